/*
 * Reports a listening socket's local endpoint and socket error to event handlers. A handler can
 * ask for a restart by setting RestartRequest, which starts false.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Cynotor.Sockets
{
    public class CynotorAsyncListenArgs : EventArgs
    {
        public CynotorAsyncListenArgs(IPEndPoint localEndpoint, SocketError sockError)
        {
            this.localEndpoint = localEndpoint;
            this.sockError = sockError;
        }

        private IPEndPoint localEndpoint;
        /// <summary>
        /// This property is private, so the endpoint can't be read from outside this class.
        /// </summary>
        private IPEndPoint localEndPoint
        {
            get { return localEndpoint; } 
        }

        private SocketError sockError;
        public SocketError SocketError
        {
            get { return sockError;}
        }
        
        private bool bRestart = false;
        public bool RestartRequest
        {
            get { return bRestart; }
            set { bRestart = value; }
        }

    }
}
