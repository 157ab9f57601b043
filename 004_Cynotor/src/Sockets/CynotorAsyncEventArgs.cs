/*
 * Carries one connection event's data to handlers: the connection, a received buffer and its byte
 * count, the last socket error and two objects supplied by the caller. The connection's own
 * reference is captured when the args are built. SetBuffer and SetSendObjectParameter fill in the
 * rest afterwards.
 */
using System;
using System.Net.Sockets;

namespace Cynotor.Sockets
{
    public class CynotorAsyncEventArgs : EventArgs
    {
        private byte[] data = null;
        private int dataLength = 0;
        private bool connected = false;
        private CynotorAsyncConnection connection = null;
        private SocketError socketError;
        // parameter for send method data.
        private object usrSendObject;
        private object usrConnectObject;

        //------------------------------------------------------
        //
        //  Constructors
        //
        //------------------------------------------------------

        public CynotorAsyncEventArgs(CynotorAsyncConnection connection)
        {
            this.connection = connection;
            connected = connection != null;
            dataLength = 0;
            usrSendObject = null;
            // The reference is read once here, so a later reassignment of the connection's
            // yourReference is not seen through UserConnectObject.
            usrConnectObject = connection.yourReference;
        }

        //------------------------------------------------------
        //
        //  Public Properties
        //
        //------------------------------------------------------

        public CynotorAsyncConnection UsedConnection
        {
            get { return connection; }
        }

        /// <summary>
        /// Data
        /// </summary>
        public byte [] Buffer
        {
            get{ return data; }
        }
        /// <summary>
        /// Count
        /// </summary>
        public int BytesReceived
        {
            get { return dataLength; }
        }

        /// <summary>
        /// connected
        /// </summary>
        public bool Connected
        {
            // Reads the connection's live state on each call, not the value worked out in the
            // constructor.
            get{ return connection.Connected; }
        }

        public SocketError LastSocketError
        {
            get { return socketError; }
            set { socketError = value; }
        }

        /// <summary>
        /// Still public but hidden from editor completion. The array is kept by reference, and only
        /// the first size bytes count as received data, which is what BytesReceived reports.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetBuffer(byte[] buffer, int size)
        {
            data = buffer;
            dataLength = size;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetSendObjectParameter(object SendObject)
        {
            usrSendObject = SendObject;
        }
        public object UserSendObject
        {
            get { return usrSendObject; }
        }
        
        public object UserConnectObject
        {
            get { return usrConnectObject; }
        }
    }

}
