/*
 * Holds per-send state in a SocketAsyncEventArgs UserToken: the size of the buffer last allocated
 * for those args, and the caller's object to hand back when the send completes. A non-null object
 * turns notification on. Null clears both the object and the flag.
 */
using System;

namespace Cynotor.Sockets
{
    public partial class CynotorAsyncConnection : IDisposable
    {
        internal sealed class SendInfo
        {
            private int iCurrentBufferSize = 0;
            private object usrObject = null;
            private bool bNotifyUser = false;

            public SendInfo(object objUserData)
            {
                this.SetUserInfo(objUserData, 0);
            }

            public void SetUserInfo(object objUserData, int iBufferSizeAllocated)
            {
                this.iCurrentBufferSize = iBufferSizeAllocated;
                if (objUserData == null)
                {
                    usrObject = null;
                    bNotifyUser = false;
                }
                else
                {
                    usrObject = objUserData;
                    bNotifyUser = true;
                }
            }

            public bool NotifySender
            {
                get { return bNotifyUser; }
            }

            /// <summary>
            /// The send paths compare this with the bytes a frame needs and allocate a new buffer
            /// when it is smaller.
            /// </summary>
            public int BufferSize
            {
                get { return iCurrentBufferSize; }
                set { iCurrentBufferSize = value; }
            }

            public object usrSuppliedObject
            {
                get { return usrObject; }
            }
        }
    }
}
