using System;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;

namespace Cynotor.Sockets
{
  /// <summary>
  /// Implements a pool of re-usable SocketAsyncEventArgs objects to avoid
  /// allocating and de-allocating them inside the network code. The user
  /// calls Get to get pooled SocketAsyncEventArgs instances.
  /// If there are no pooled instances available
  /// when Get is called, then it will allocate a new one.
  /// Call Release to return instances to the pool.
  /// </summary>
    internal sealed class SocketEventArgPool : IDisposable
  {
      private int _MaxBurst;
      private Stack<SocketAsyncEventArgs> _pool;
      private bool _bDisposed;

    /// <summary>
    /// Constructor
    /// </summary>
    public SocketEventArgPool()
    {
        _MaxBurst = 50;

        // The initial capacity equals the retention cap, so the stack never grows while the cap
        // holds.
        _pool = new Stack<SocketAsyncEventArgs>(_MaxBurst);
        _bDisposed = false;
    }

    ~SocketEventArgPool()
    {
        Dispose(false);
    }

    /// <summary>
    /// dispose all instances in pool
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// dispose all instances in pool
    /// </summary>
    /// <param name="disposing"></param>
    private void Dispose(Boolean disposing)
    {
        if (_bDisposed == true) return;
	
        if (disposing == true)  
        {
        }

        // A finalizer also calls Clear, which disposes pooled SocketAsyncEventArgs objects.
        Clear();
        
        _bDisposed = true;
    }


    /// <summary>
    /// Gets a SocketAsyncEventArg instance from the
    /// pool.
    /// </summary>
    /// <returns></returns>
    public SocketAsyncEventArgs Get()
    {
      lock (_pool)
      {
        if (_pool.Count == 0)
        {
          // An empty pool never blocks; it allocates a new instance, so more objects can be in use
          // than the pool keeps.
          return new SocketAsyncEventArgs();
        }

        return _pool.Pop();
      }
    }

    /// <summary>
    /// Add a SocketAsyncEventArg instance to the pool.
    /// </summary>
    /// <param name="e"></param>
    public void Release(SocketAsyncEventArgs e)
    {
      lock (_pool)
      {
            // At most _MaxBurst instances are kept; extras are disposed.
            if (_pool.Count < _MaxBurst)
                _pool.Push(e);
            else
            {
                // The token is cleared before disposal so the disposed object no longer references
                // user state.
                e.UserToken = null; //release user token first
                e.Dispose(); // over capacity, done use it any longer
            }
      }
    }
    /// <summary>
    /// Number of eventargs in pool
    /// </summary>
    public int Count
    {
        get
        {
            lock (_pool)
            {
                return _pool.Count;
            }
        }
    }
    /// <summary>
    /// clear the pool 
    /// </summary>
    public void Clear()
    {
        lock (_pool)
        {
            foreach (SocketAsyncEventArgs e in _pool)
            {
                e.UserToken = null; // first release user token
                e.Dispose();
            }
            _pool.Clear();
            // With the cap set to zero, every later Release disposes its instance instead of
            // pooling it.
            _MaxBurst = 0;
        }
    }

  }
}
