/*
 * Base of the proxy connection state machine. Every event a VtpPrivate context can deliver has a
 * virtual handler here that throws, so a state accepts only the events it overrides and fails any
 * other with the event and state name. A state changes the machine only through setState, which
 * hands the next state to Context, so Context must be set before a handler that switches state
 * runs.
 */
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Connections.Vtp.Private;

namespace Cynotor.Ng.Connections.Vtp.proxy
{
    public abstract class State
    {
        /// <summary>
        /// Set to the runtime class name and appended to every IllegalState message.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// The subclasses shown each keep a single static Instance, so whatever Context was
        /// assigned last is the one every user of that instance acts on.
        /// </summary>
        public VtpPrivate Context { get; set; }

        protected State()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                Name = GetType().Name;
            }
        }

        /// <summary>
        /// Delegates the transition to the context; with no Context set it throws
        /// NullReferenceException.
        /// </summary>
        protected void setState(State state)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                this.Context.setState(state);
            }
        }

        /// <summary>
        /// Default for every handler below: throw. The message is the handler signature followed
        /// directly by Name with no separator, e.g. "IllegalState:
        /// start()StateIdleWaitReportTimer".
        /// </summary>
        public virtual void start(string vtpProxy)
        {
            throw new Exception("IllegalState: start()"+Name);
        }

        public virtual void EmergencyProxyRetrieved(VtpSettings.Proxy proxy)
        {
            throw new Exception("IllegalState: EmergencyProxyRetrieved(VtpSettings.Proxy proxy)" + Name);
        }

        public virtual void EmergencyProxyRetrieveFinished() 
        {
            throw new Exception("IllegalState: EmergencyProxyRetrieveFinished()" + Name);
        }

        public virtual void echoResponse(int packetNr)
        {
            throw new Exception("IllegalState: echoResponse(int packetNr)" + Name);
        }

        public virtual void echoTimerFired()
        {
            throw new Exception("IllegalState: echoTimerFired()" + Name); 
        }

        public virtual void pasResponseTimerFired()
        {
            throw new Exception("IllegalState: pasResponseTimerFired()" + Name);
        }

        public virtual void pasConnected()
        {
            throw new Exception("IllegalState: pasConnected()" + Name);
        }

        public virtual void pasConnectError(string reason)
        {
            throw new Exception("IllegalState: pasConnectError(String reason)" + Name);
        }

        public virtual void pasConnectRefused()
        {
            throw new Exception("IllegalState: pasConnectRefused()" + Name);
        }

        public virtual void idleReportTimerFired(string reason)
        {
            throw new Exception("IllegalState: idleReportTimerFired(String reason)" + Name);
        }

        public virtual void sessionRetryTimerFired()
        {
            throw new Exception("IllegalState: sessionRetryTimerFired()" + Name);
        }

        public virtual void connectTimerFired()
        {
            throw new Exception("IllegalState: connectTimerFired()" + Name);
        }

        public virtual void connectError(int error, string reason)
        {
            throw new Exception("IllegalState: connectError(int error, String reason)" + Name);
        }

        public virtual void connected()
        {
            throw new Exception("IllegalState: connected()" + Name);
        }

        public virtual void disconnected(int error, string reason)
        {
            throw new Exception("IllegalState: disconnected(int error, String reason)" + Name);
        }

        public virtual void pasResponse(PasClientMessage message)
        {
            throw new Exception("IllegalState: pasResponse(PasClientMessage message)" + Name);
        }

        public virtual void pasReject(string reason)
        {
            throw new Exception("IllegalState: pasReject(String reason)" + Name);
        }

        public virtual void pasSessionEnded()
        {
            throw new Exception("IllegalState: pasSessionEnded()" + Name);
        }

        public virtual void shutdownRequestFromProxy()
        {
            throw new Exception("IllegalState: shutdownRequestFromProxy()" + Name);
        }

        /// <summary>
        /// StateIdle and StateIdleWaitReportTimer override this with an empty body, so cancelling
        /// in those states is accepted.
        /// </summary>
        public virtual void cancel()
        {
            throw new Exception("IllegalState: cancel()" + Name);
        }

        public virtual void noMoreActiveSessions()
        {
            throw new Exception("IllegalState: noMoreActiveSessions()" + Name);
        }
    }
}
