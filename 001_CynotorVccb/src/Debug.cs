using System;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Vccb
{
    /// <summary>
    /// Class to store data only used for debug and usability test.
    /// </summary>
    public class Debug
    {
        /// <summary>
        /// Event data carrying a single text; Text can only be set through the constructor.
        /// </summary>
        public class InfoEventArgs : EventArgs
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="Text">Content of information text</param>
            public InfoEventArgs(string Text)
            {
                this.Text = Text;
            }
            /// <summary>
            /// Get access to information text
            /// </summary>
            public String Text { get; private set; }
        }

        /// <summary>
        /// Delegate type used by information events
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Event data, content text.</param>
        public delegate void InfoEventHandler(object sender, InfoEventArgs e);
        /// <summary>
        /// Sender just to session setup optimization.
        /// </summary>
        public static DateTime Start;
        /// <summary>
        /// Receiver just to session setup optimization.
        /// </summary>
        public static DateTime End;
        /// <summary>
        /// Static counters shared by every caller; nothing here resets Start, End or Count.
        /// </summary>
        public static int Count;

        /// <summary>
        /// Internal so only this library creates the instance held by vccb.debug.
        /// </summary>
        internal Debug()
        {
        }
        
        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="Text"></param>
        internal void DebugInfo(object sender, string Text)
        {
        }
    }
}
