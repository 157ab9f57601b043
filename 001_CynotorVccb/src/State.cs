using System;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Vccb
{
    /// <summary>
    /// This class maintains all state information.
    /// 
    /// This information can be accessed from the application using vccb, and showed on screen.
    /// The information is available after the application has initialized vccb
    /// 
    /// </summary>
    public class State
    {
        /// <summary>
        /// This enum maintains the state of the connection to the CS, the connection 
        /// state will change in reaction to changes in the data connection.
        /// 
        /// Also commands sent from the application triggers state changes, for example:
        /// 
        /// Connect: ConnectionState will presumably reach Connected.
        /// Disconnect; ConnectionState will presumably reach Null
        /// </summary>
        public enum ConnectionStateEnum
        {
            /// <summary>
            /// Connection states in rough order; Connected is the only state with access to the
            /// server database.
            /// </summary>
            Null,           // At start and when user sends Disconnect command
            Testing,        // Testing connectionstate to CS
            Connecting,     // Connection procedure, notice the connection is a parent for lots of Corbacomponents/Sessions!
            Connected       // Only when we are actually connected we have access to the DB in CS!
        };

        /// <summary>
        /// This enum maintains account state. It is helpful when changing connectivity
        /// between manual and auto at runtime.
        /// </summary>
        public enum AccountStateEnum
        {
            Null,         //Initial value
            SigningIn,    //Set as a result of Signin-request started, also in response to auto-config change via Logoff()/SignIn()
            SignedIn      //Set when Account is fully initialized.
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// 
        internal State()
        {
            // Both states start at Null; events fire only on later changes, not for these initial
            // values.
            this._AccountState = AccountStateEnum.Null;
            this._ConnectionState = ConnectionStateEnum.Null;
        }

        /// <summary>
        /// Get ConnectionState
        /// </summary>
        public ConnectionStateEnum ConnectionState
        {
            get
            {
                return this._ConnectionState;
            }
            internal set
            {
                // The event is raised only on an actual change, so setting the same value twice
                // notifies once.
                if (this._ConnectionState != value)
                {
                    this._ConnectionState = value;
                    if (this.ConnectionStateChanged != null)
                    {
                        // Sender is always null, so handlers must read the new value from
                        // vccb.state rather than from the sender.
                        this.ConnectionStateChanged(null, new EventArgs());
                    }
                }
            }
        }

        private ConnectionStateEnum _ConnectionState;
        /// <summary>
        /// Get AccountState
        /// </summary>
        public AccountStateEnum AccountState
        {
            get
            {
                return this._AccountState;
            }
            internal set
            {
                // Same change-only notification rule as ConnectionState.
                if (this._AccountState != value)
                {
                    this._AccountState = value;
                    if (this.AccountStateChanged != null)
                    {
                        this.AccountStateChanged(null, new EventArgs());
                    }
                }
            }
        }

        private AccountStateEnum _AccountState;

        /// <summary>
        /// Enables events whenever connection state changes
        /// </summary>
        public event EventHandler? ConnectionStateChanged;
        /// <summary>
        /// Enables event whenever account state changes
        /// </summary>
        public event EventHandler? AccountStateChanged;
    }
}
