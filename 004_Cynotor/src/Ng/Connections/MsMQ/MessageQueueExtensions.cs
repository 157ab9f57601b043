using System;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace Cynotor.Ng.Connections.MsMQ
{
    /// <summary>
    /// Check this out: https://msdn.microsoft.com/en-us/library/system.messaging.messagequeue.number_of_messages
    /// </summary>
    public static class MessageQueueExtensions 
    {
        private const byte  VT_NULL = 1;
        private const byte  VT_UI4  = 19;
        private const int   PROPID_MGMT_QUEUE_MESSAGE_COUNT = 7;

        [DllImport("mqrt.dll")]
        private static extern int MQMgmtGetInfo([MarshalAs(UnmanagedType.BStr)] string computerName, [MarshalAs(UnmanagedType.BStr)] string objectName, ref MQMGMTPROPS mgmtProps);

        /// <summary>
        /// Queue names are lower-cased in every path; "." stands for the local machine.
        /// </summary>
        public static uint GetLocalCount(string sQueueName) 
        {
            return Count(string.Format("OS:.\\Private$\\{0}", sQueueName.ToLower()), null);
        }

        public static uint GetRemoteCount(string sMachineName, string sQueueName, string sAddress = null) 
        {
            // When no address is given, the machine name is also used as the computer to query.
            return Count(string.Format("OS:{0}\\Private$\\{1}", sMachineName, sQueueName.ToLower()),
                         string.IsNullOrEmpty(sAddress) ? sMachineName : sAddress);
        }

        /// <summary>
        /// A valid IP address gives a TCP: path. Anything else fails to parse and falls back to an
        /// OS: path that uses the address as a machine name.
        /// </summary>
        public static uint GetOutboundCount(string sAddress, string sQueueName) 
        {
            try
            {
                var address = IPAddress.Parse(sAddress);
                return Count(string.Format("TCP:{0}\\Private$\\{1}", address.ToString(), sQueueName.ToLower()), null);
            }
            catch (Exception)
            {
                return Count(string.Format("OS:{0}\\Private$\\{1}", sAddress, sQueueName.ToLower()), null);
            }
        }

        /// <summary>
        /// Counts the amount of messages in a MessageQueue.
        /// </summary>
        /// <param name="path">
        /// <para>The path of the queue, with the MSMQ prefix</para>
        /// <para>The options supported are OS, DIRECT, and TCP</para>
        /// <para>Example: OS:.\\Private$\\MyLocalQueue.</para>
        /// </param>
        /// <param name="machineName">
        /// <para>The name of the computer hosting the queue.</para>
        /// <para>Only relevant for remote paths.</para>
        /// <para>Omitted for local paths.</para>
        /// </param>
        /// <returns></returns>
        private static uint Count(string path, string machineName = null) 
        {
            var mgmtProps = new MQMGMTPROPS();
            try {
                // Allocate Memory for the PROPID array.  Since this is just a long we can
                // use Marshal to allocate a chunk of memory.
                mgmtProps.cProp = 1;
                mgmtProps.aPropID = Marshal.AllocHGlobal(4);
                Marshal.WriteInt32(mgmtProps.aPropID, PROPID_MGMT_QUEUE_MESSAGE_COUNT);

                // Allocate the memory for the PROPVARIANT array.  Since PROPVARIANT is a
                // struct we need to use the SizeOf function.
                mgmtProps.aPropVar = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MQPROPVariant)));
                
                // The variant goes in as VT_NULL so MSMQ allocates the return type itself and
                // fills in VT_UI4 with the count.
                Marshal.StructureToPtr(new MQPROPVariant() {
                    vt = VT_NULL
                }, mgmtProps.aPropVar, false);

                // Allocate the HRESULT
                mgmtProps.status = Marshal.AllocHGlobal(4);
                Marshal.WriteInt32(mgmtProps.status, 0);

                var res = MQMgmtGetInfo(
                    machineName,
                    "queue=Direct=" + path,
                    ref mgmtProps
                );

                // If the HRESULT was not OK, we return uint.MaxValue.
                if (res != 0 || Marshal.ReadInt32(mgmtProps.status) != 0)
                    return uint.MaxValue;

                // Return the stored values.
                var propOut = (MQPROPVariant)Marshal.PtrToStructure(mgmtProps.aPropVar,
                                                                    typeof(MQPROPVariant));

                // If the queue we were trying to search no longer exists, then
                // the type of the variant stored in the PROPOUT element will
                // have been set to VT_NULL.
                if (propOut.vt != VT_UI4) {
                    // A queue that no longer exists also reports 0 here.
                    return 0;
                }
                return propOut.ulVal;
            } finally {
                // Free the pointers so we don't leak memory.
                Marshal.FreeHGlobal(mgmtProps.aPropID);
                // Each pointer is set before the call that follows it can throw, and FreeHGlobal
                // ignores a zero pointer, so the cleanup is harmless after a partial allocation.
                Marshal.FreeHGlobal(mgmtProps.aPropVar);
                Marshal.FreeHGlobal(mgmtProps.status);
            }
        }
        /// <summary>
        ///    The MQMGMTPROPS structure defines an array of management queue properties and values that are used to  
        ///    return the management information about the queue.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct MQMGMTPROPS {
            public   uint cProp;
            public   IntPtr  aPropID;
            public   IntPtr  aPropVar;
            public   IntPtr  status;
        }

        /// <summary>
        /// A PROPVARIANT layout of 24 bytes: the type tag, padding, then the value at offset 8. The
        /// longs at the end only pad the struct to its size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct MQPROPVariant 
        {
            public byte vt;
            public byte spacer;
            public short spacer2;
            public int spacer3;
            public uint ulVal;
            public long spacer4;
            public long spacer5;
        }
    }
}
