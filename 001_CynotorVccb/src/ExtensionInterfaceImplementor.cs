/*
 * Singleton, reachable only through the static Instance field because the constructor is private,
 * that holds a settable CurrentQuality value and a QualityChanged event which FireQualityChanged
 * raises on demand.
 */
using System;
using Cynotor.Ng.Connections;
using Cynotor.Ng;
using static Cynotor.Vccb.Session.Call.Voip;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Vccb
{
    public class ExtensionInterfaceImplementor
    {
        public delegate void QualityEventHandler(object sender, EventArgs e);
        public event QualityEventHandler QualityChanged;
        public int CurrentQuality { get; set; }
        public static readonly ExtensionInterfaceImplementor Instance = new ExtensionInterfaceImplementor();
        private byte[] _SampledData = new byte[320];
        private byte[] sampleData = new byte[320];
        private byte[] _readyToSend = new byte[160];
        private short[] _part = new short[160];
        private ExtensionInterfaceImplementor()
        {

        }


        public void FireQualityChanged()
        {
            // Skips raising when no handler is subscribed; assigning CurrentQuality does not raise
            // the event by itself.
            if (QualityChanged != null)
            {
                QualityChanged(this, new EventArgs());
            }
        }

    }
}
