using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections
{
    /// <summary>
    /// Reusable SocketAsyncEventArgs for connect, receive and send. A completion runs its handler
    /// under the framework lock, as every callback of the framework does.
    /// </summary>
    internal sealed class SocketAsyncEventArgsPool
    {
        internal static readonly SocketAsyncEventArgsPool Instance = new SocketAsyncEventArgsPool();

        private const int MaxPooled = 50;
        private readonly Stack<PooledEventArgs> _Pool = new Stack<PooledEventArgs>();

        private sealed class PooledEventArgs : SocketAsyncEventArgs
        {
            internal object Owner;
            internal Activity Activity;
            internal EventHandler<SocketAsyncEventArgs> Handler;

            internal void CompleteOnPoolThread()
            {
                System.Threading.ThreadPool.QueueUserWorkItem(state => OnCompleted(this));
            }

            protected override void OnCompleted(SocketAsyncEventArgs e)
            {
                lock (cynotor.ng.synchronization)
                {
                    using (CLogTrace.FwFunctionEntry(Activity, Owner))
                    {
                        Handler?.Invoke(Owner, e);
                    }
                }
            }
        }

        private SocketAsyncEventArgsPool() { }

        /// <summary>
        /// Event args for a connect.
        /// </summary>
        internal SocketAsyncEventArgs Pop(object owner, Activity activity, EventHandler<SocketAsyncEventArgs> completed)
        {
            PooledEventArgs e;
            lock (_Pool)
                e = _Pool.Count > 0 ? _Pool.Pop() : new PooledEventArgs();
            e.Owner = owner;
            e.Activity = activity;
            e.Handler = completed;
            return e;
        }

        /// <summary>
        /// Event args for a receive into a buffer of the given size.
        /// </summary>
        internal SocketAsyncEventArgs Pop(object owner, Activity activity, EventHandler<SocketAsyncEventArgs> completed, int bufferSize)
        {
            SocketAsyncEventArgs e = Pop(owner, activity, completed);
            e.SetBuffer(new byte[bufferSize], 0, bufferSize);
            return e;
        }

        /// <summary>
        /// Event args that send the first count bytes of data.
        /// </summary>
        internal SocketAsyncEventArgs Pop(object owner, Activity activity, EventHandler<SocketAsyncEventArgs> completed, byte[] data, int count)
        {
            SocketAsyncEventArgs e = Pop(owner, activity, completed);
            e.SetBuffer(data, 0, count);
            return e;
        }

        /// <summary>
        /// Runs the handler of an operation that completed synchronously on a pool thread, under
        /// the lock as for any completion, so a run of immediate completions does not chain calls
        /// on one stack.
        /// </summary>
        internal void CompletedSynchronously(SocketAsyncEventArgs e)
        {
            ((PooledEventArgs)e).CompleteOnPoolThread();
        }

        /// <summary>
        /// Returns event args after their completion. Args of a connect are not reused.
        /// </summary>
        internal void Push(SocketAsyncEventArgs e)
        {
            PooledEventArgs pooled = e as PooledEventArgs;
            if (pooled == null)
                return;
            pooled.Owner = null;
            pooled.Handler = null;
            if (pooled.LastOperation == SocketAsyncOperation.Connect)
            {
                pooled.Dispose();
                return;
            }
            pooled.SetBuffer(null, 0, 0);
            pooled.RemoteEndPoint = null;
            lock (_Pool)
            {
                if (_Pool.Count < MaxPooled)
                    _Pool.Push(pooled);
                else
                    pooled.Dispose();
            }
        }
    }
}
