/*
 * Holds the live connections of one CynotorAsyncSocket in a list guarded by the lock that socket
 * shares, so additions, removals and the sweeps that end or close every connection never overlap.
 * After Dispose the list is empty and further additions are dropped.
 */
using System;
using System.Collections.Generic;

namespace Cynotor.Sockets
{
    internal sealed class CynotorConnectionList : IDisposable
    {
        private List<CynotorAsyncConnection> _list;
        private bool _bClearing;
        private bool _bDisposed;
        private object _globalLock;

        public CynotorConnectionList(object globalLock)
        {
            _list = new List<CynotorAsyncConnection>(10);
            _bClearing = false;
            _bDisposed = false;
            _globalLock = globalLock;
        }

        ~CynotorConnectionList()
        {
            Dispose(false);
        }

        /// <summary>
        /// Ignored once disposed or while _bClearing is set, so a connection that completes after
        /// teardown is not kept.
        /// </summary>
        public void AddConnection(CynotorAsyncConnection connection)
        {
            lock (_globalLock)
            {
                if ((_bClearing == false) && (_bDisposed == false))
                {
                    _list.Add(connection);
                }
            }
        }

        /// <summary>
        /// Returns whether the list is empty after the call, which the socket uses to detect the
        /// end of a stop. After Dispose it always reports true, because the list has been cleared.
        /// </summary>
        public bool RemoveConnection(CynotorAsyncConnection connection)
        {
            lock (_globalLock)
            {
                if ((_bClearing == false) && (_bDisposed == false))
                {
                    _list.Remove(connection);
                }
                
                return (_list.Count == 0);
            }
        }

        /// <summary>
        /// Calls EndConnection on each connection in list order while holding the lock.
        /// </summary>
        public void EndAllConnections()
        {
            lock (_globalLock)
            {
                foreach (CynotorAsyncConnection connection in _list)
                {
                    connection.EndConnection();
                }
            }
        }

        /// <summary>
        /// Same sweep as EndAllConnections, but it calls CloseConnection on each connection.
        /// </summary>
        public void CloseAllConnections()
        {
            lock (_globalLock)
            {
                foreach (CynotorAsyncConnection connection in _list)
                {
                    connection.CloseConnection();
                }
            }

        }

        public int Count
        {
            get
            {
                lock (_globalLock)
                {
                    return _list.Count;
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by _bDisposed, so a second call does nothing. Each connection is disposed, then
        /// the list is cleared and its capacity released.
        /// </summary>
        private void Dispose(bool bIsDisposing)
        {
            if (_bDisposed == false)
            {
                if (bIsDisposing)
                {
                }

                _bDisposed = true;

                lock (_globalLock)
                {
                    foreach (CynotorAsyncConnection connection in _list)
                    {
                        connection.Dispose();
                    }

                    _list.Clear();
                    _list.TrimExcess();
                }
            }
        }

        #endregion
    }
}
