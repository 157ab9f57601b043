/*
 * Sends one user feedback form to the server over a Connection and reports the answer to an
 * ISendFeedback callback. A two-state machine drives it. StateNull accepts Start, attaches the
 * message and disconnect handlers, sends the request and moves to StateSendingRequest. That state
 * turns the matching reply or a disconnect into Success or Failed, detaches the handlers and
 * returns to StateNull. Each Start takes a new request number from a counter shared by all
 * instances, and replies whose number differs are ignored. Any call the current state does not
 * override throws InvalidOperationException.
 */
using Cynotor.Ng.Messaging;

using Cynotor.Ng.LogTrace;
using Messages;

namespace Cynotor.Vccb.Session
{
  public class SendFeedback
  {
    /// <summary>
    /// Shared by every instance and incremented on every Start, including calls that later return
    /// false or throw.
    /// </summary>
    private static uint _NextRequestId;

    private uint _RequestId;
    private Connection _Connection;
    private ISendFeedback _iSendFeedback;
    /// <summary>
    /// Both states are singletons, so the state is compared and swapped by reference.
    /// </summary>
    private State _State = StateNull.Instance;

    public SendFeedback(Connection connection)
    {
      using (CLogTrace.FunctionEntry())
      {
        _Connection = connection;
      }
    }

    public bool Start(string username, int issuetype, string description, ISendFeedback iSendFeedback)
    {
      using (CLogTrace.FunctionEntry())
      {
        // The new request number is taken before the state check, so it advances even when Start
        // returns false or throws.
        _RequestId = _NextRequestId++;
        // The int issue type is cast straight to the enum; the result is false when the connection
        // is not up.
        return _State.Start(this, username, (UserAccountMessage.Feedback.EIssueType)issuetype, description, iSendFeedback);
      }
    }

    public void Cancel()
    {
      using (CLogTrace.FunctionEntry())
      {
          // In StateNull this throws InvalidOperationException, since only a pending request can
          // be cancelled; while sending, it only drops the callback, and the handlers stay until a
          // reply or disconnect arrives.
          _State.Cancel(this);
      }
    }

    private State state
    {
      get
      {
        return _State;
      }
      set
      {
        cynotor.ng.logtrace.TraceFunctionParameter(0, "Old state", _State);
        cynotor.ng.logtrace.TraceFunctionParameter(0, "New state", value);

        // Setting the same state throws, so every transition must actually move between the two
        // states.
        if (_State != value)
        {
          _State = value;
        }
        else
        {
          throw new System.Exception("Huh, a statechange without a change...");
        }
      }
    }

    private void _Connection_Message(object sender, MessageEventArgs e)
    {
      using (CLogTrace.FunctionEntry())
      {
        // Replies with another request number, other message types or no type are ignored.
        if ((e.UserAccountMessage != null) && e.UserAccountMessage.ieClientReference.Present &&
           (e.UserAccountMessage.ieClientReference.m_uiRequestNr.Value == _RequestId) &&
            e.UserAccountMessage.ieMessageType.Present)
        {
          switch (e.UserAccountMessage.ieMessageType.m_eMessageType.Value)
          {
            case UserAccountMessage.EMessageType.SendFeedbackRequest:
              // A reply lacking a result counts as a failure with a generic message; otherwise
              // m_bSuccess chooses success or failure.
              if (e.UserAccountMessage.ieResult.Present == false)
              {
                _State.StoreFeedbackFailed(this, "System Error, please try again later (1)");
              }
              else
              {
                if (e.UserAccountMessage.ieResult.m_bSuccess == true)
                {
                  _State.StoreFeedbackSuccess(this);
                }
                else
                {
                  _State.StoreFeedbackFailed(this, string.Format("Unable to store the feedback form"));
                }
              }
              break;
            default:
              break;
          }
        }
      }
    }

    private void _Connection_Disconnected(object sender, System.EventArgs e)
    {
      using (CLogTrace.FunctionEntry())
      {
        _State.Disconnected(this);
      }
    }

    /// <summary>
    /// Base state: every operation throws unless a derived state overrides it, which rejects calls
    /// made in the wrong state.
    /// </summary>
    abstract class State
    {
      internal virtual bool Start(SendFeedback feedbackContext, string username, UserAccountMessage.Feedback.EIssueType issuetype, string description, ISendFeedback iSendFeedback)
      {
        throw new System.InvalidOperationException();
      }
      internal virtual void Cancel(SendFeedback feedbackContext)
      {
        throw new System.InvalidOperationException();
      }
      internal virtual void StoreFeedbackSuccess(SendFeedback feedbackContext)
      {
        throw new System.InvalidOperationException();
      }
      internal virtual void StoreFeedbackFailed(SendFeedback feedbackContext, string Error)
      {
        throw new System.InvalidOperationException();
      }
      internal virtual void Disconnected(SendFeedback feedbackContext)
      {
        throw new System.InvalidOperationException();
      }
    }
    class StateNull : State
    {
      private static StateNull _instance = new StateNull();
      internal static StateNull Instance { get { return _instance; } }

      internal override bool Start(SendFeedback feedbackContext, string username, UserAccountMessage.Feedback.EIssueType issuetype, string description, ISendFeedback iSendFeedback)
      {
        using (CLogTrace.FunctionEntry())
        {
          // When not connected, nothing is attached or sent and false is returned; the state stays
          // StateNull.
          if (feedbackContext._Connection.IsConnected == true)
          {
            // Handlers and the callback are set up before the send, so the reply and disconnect
            // handlers are already in place for this request.
            feedbackContext.AddEventHandlers();
            feedbackContext._iSendFeedback = iSendFeedback;
            try
            {
              feedbackContext.SendFeedbackRequest(username, issuetype, description);
            }
            catch
            {
              // A send that throws leaves the state StateNull with no handlers attached.
              feedbackContext.RemoveEventHandlers();
              throw;
            }
            // The state changes only after a send that did not throw.
            feedbackContext.state = StateSendingRequest.Instance;
            return true;
          }
          return false;
        }
      }
    }
    class StateSendingRequest : State
    {
      private static StateSendingRequest _instance = new StateSendingRequest();
      internal static StateSendingRequest Instance { get { return _instance; } }

      internal override void Cancel(SendFeedback feedbackContext)
      {
        using (CLogTrace.FunctionEntry())
        {
          // Only the callback is dropped; the state stays StateSendingRequest, so the eventual
          // reply or disconnect still detaches the handlers and returns to StateNull without
          // notifying anyone.
          feedbackContext._iSendFeedback = null;
        }
      }

      internal override void StoreFeedbackFailed(SendFeedback feedbackContext, string Error)
      {
        using (CLogTrace.FunctionEntry())
        {
          // The callback is cleared after use, so it is called at most once per request.
          if (feedbackContext._iSendFeedback != null)
          {
            feedbackContext._iSendFeedback.Failed(Error);
            feedbackContext._iSendFeedback = null;
          }
          // Handlers are detached before the state change, so a later message for this request
          // finds no handler.
          feedbackContext.RemoveEventHandlers();
          feedbackContext.state = StateNull.Instance;
        }
      }

      internal override void StoreFeedbackSuccess(SendFeedback feedbackContext)
      {
        using (CLogTrace.FunctionEntry())
        {
          if (feedbackContext._iSendFeedback != null)
          {
            feedbackContext._iSendFeedback.Success();
            feedbackContext._iSendFeedback = null;
          }
          feedbackContext.RemoveEventHandlers();
          feedbackContext.state = StateNull.Instance;
        }
      }

      internal override void Disconnected(SendFeedback feedbackContext)
      {
        using (CLogTrace.FunctionEntry())
        {
          if (feedbackContext._iSendFeedback != null)
          {
            feedbackContext._iSendFeedback.Failed("You where disconnected while sending the feedback, please sign in again");
            feedbackContext._iSendFeedback = null;
          }
          feedbackContext.RemoveEventHandlers();
          feedbackContext.state = StateNull.Instance;
        }
      }
    }

    private void AddEventHandlers()
    {
      using (CLogTrace.FunctionEntry())
      {
        _Connection.MessageEvent += new MessageEventHandler(_Connection_Message);
        _Connection.DisconnectedEvent += new System.EventHandler(_Connection_Disconnected);
      }
    }

    private void RemoveEventHandlers()
    {
      using (CLogTrace.FunctionEntry())
      {
        // Removal works with fresh delegate instances because delegates compare equal when their
        // target and method match.
        _Connection.MessageEvent -= new MessageEventHandler(_Connection_Message);
        _Connection.DisconnectedEvent -= new System.EventHandler(_Connection_Disconnected);
      }
    }

    private void SendFeedbackRequest(string username, UserAccountMessage.Feedback.EIssueType issuetype, string description)
    {
      using (CLogTrace.FunctionEntry())
      {
        // The message object is a single shared instance, so it is cleared first to drop fields
        // left by any earlier message.
        UserAccountMessage.Instance.Clear();

        UserAccountMessage.Instance.ieMessageType.Present = true;
        UserAccountMessage.Instance.ieMessageType.m_eMessageType.Value = UserAccountMessage.EMessageType.SendFeedbackRequest;

        UserAccountMessage.Instance.ieClientReference.Present = true;
        // The request number goes in the client reference; _Connection_Message matches replies on
        // it.
        UserAccountMessage.Instance.ieClientReference.m_uiRequestNr.Value = _RequestId;

        UserAccountMessage.Instance.ieFeedback.Present = true;

        // The application name picks the application type regardless of case; any other name
        // throws, and StateNull.Start then removes the handlers and rethrows.
        switch (vccb.ApplicationName.ToLower())
        {
          case "mobilevoip":
            UserAccountMessage.Instance.ieFeedback.m_eApplicationType = UserAccountMessage.Feedback.EApplicationType.MOBILEVOIP;
            break;
          case "softdialer":
            UserAccountMessage.Instance.ieFeedback.m_eApplicationType = UserAccountMessage.Feedback.EApplicationType.SOFTDIALER;
            break;
          case "mobicalls":
            UserAccountMessage.Instance.ieFeedback.m_eApplicationType = UserAccountMessage.Feedback.EApplicationType.MOBICALLS;
            break;
          default:
            throw new System.Exception("Cannot send feedback form.");
        }
        UserAccountMessage.Instance.ieFeedback.m_sUserName = username;
        UserAccountMessage.Instance.ieFeedback.m_sUserFeedBack = description;
        UserAccountMessage.Instance.ieFeedback.m_eIssueType = issuetype;

        UserAccountMessage.Instance.ieDeviceIdentifier.Present = true;
        UserAccountMessage.Instance.ieDeviceIdentifier.m_sDeviceIdentifier = vccb._iMisc.GetDeviceId();
        UserAccountMessage.Instance.ieDevicePlatformInformation.Present = true;
        UserAccountMessage.Instance.ieDevicePlatformInformation.m_sVersion = vccb._iMisc.GetOsVersion();
        UserAccountMessage.Instance.ieDeviceModelInformation.Present = true;
        // The model string joins the manufacturer and the model with one space.
        UserAccountMessage.Instance.ieDeviceModelInformation.m_sModel = vccb._iMisc.GetDeviceManufacturer() + " " + vccb._iMisc.GetDeviceModel();

        UserAccountMessage.Instance.ieVersionInformation.Present = true;
        UserAccountMessage.Instance.ieVersionInformation.m_ePlatform = vccb._iMisc.Platform;
        UserAccountMessage.Instance.ieVersionInformation.m_uiMajor = (uint)vccb.ApplicationMajorVersion;
        UserAccountMessage.Instance.ieVersionInformation.m_uiMinor = (uint)vccb.ApplicationMinorVersion;
        UserAccountMessage.Instance.ieVersionInformation.m_uiBuild = (uint)vccb.ApplicationBuildNumber;
        UserAccountMessage.Instance.ieVersionInformation.m_sApplicationId = vccb.ApplicationName;

        _Connection.Send(UserAccountMessage.Instance);
      }
    }

    public interface ISendFeedback
    {
      void Success();
      void Failed(string Error);
    }
  }
}
