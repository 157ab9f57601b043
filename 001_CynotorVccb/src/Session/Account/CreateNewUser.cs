/*
 * Drives one new-account request through an event-driven state machine. The caller fills a NewUser
 * and calls Start with a callback; CreateNewUser then logs off any current account, connects if
 * needed, sends a Create user-account message and waits for the CreateResponse. Connection events
 * (connected, disconnected, message) move the request forward. The class subscribes to them only
 * while a request runs and passes each one to the current State object. Each State subclass is a
 * stateless singleton that overrides only the events valid in its step, and every ending path
 * reports through ICreateNewUser, unsubscribes and returns to StateNull.
 */
using Messages;
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
namespace Cynotor.Vccb.Session.Account
{
  /// <summary>
  /// Plain data for the account to create. StateNull.Start rejects it when _Username or _Password
  /// is empty or _Country is not positive. Create copies each property into the outgoing message,
  /// putting _Description, _Brand, _Product and _WxxProduct into a single label entry.
  /// </summary>
  public class NewUser
  {
    public string _Username { get; set; }

    public string _Password { get; set; }

    public string _EmailAddress { get; set; }

    public int _Country { get; set; }

    public string _Description { get; set; }

    public uint _Brand { get; set; }

    public uint _Product { get; set; }

    public uint _WxxProduct { get; set; }
  }
  public class CreateNewUser
  {
    /// <summary>
    /// Set by StateNull.Start and set back to null by every state that ends the request, so it is
    /// non-null only while a request runs.
    /// </summary>
    private CreateNewUser.ICreateNewUser _iCreateNewUser;
    /// <summary>
    /// Data of the latest request, read by Create and Logon; it is not cleared when the request
    /// ends.
    /// </summary>
    private NewUser _NewUser;
    /// <summary>
    /// Begins at StateNull, the only state that overrides Start. A second Start before the first
    /// request ends reaches the base State.Start and throws InvalidOperationException.
    /// </summary>
    private CreateNewUser.State _State = CreateNewUser.StateNull.Instance;

    public CreateNewUser()
    {
      using (CLogTrace.FunctionEntry())
      {
      }
    }

    /// <summary>
    /// False means StateNull rejected the input and nothing was changed. True means the request is
    /// under way, and its outcome arrives later through the callback, not through this return
    /// value.
    /// </summary>
    public bool Start(NewUser newuser, CreateNewUser.ICreateNewUser iCreateNewUser)
    {
      bool flag;
      using (CLogTrace.FunctionEntry())
        flag = this._State.Start(this, newuser, iCreateNewUser);
      return flag;
    }

    /// <summary>
    /// Every transition goes through this setter. It logs the old and new state and throws when the
    /// new value equals the current one, so each transition must move to a different step.
    /// </summary>
    private CreateNewUser.State state
    {
      get => this._State;
      set
      {
        CLogTrace.TraceFunctionParameter("Old state", (object)this._State);
        CLogTrace.TraceFunctionParameter("New state", (object)value);
        if (this._State == value)
          throw new Exception("Huh, a statechange without a change...");
        this._State = value;
      }
    }

    private void Connection_ConnectError(object sender, Connection.ConnectErrorEventArgs e)
    {
      using (CLogTrace.FunctionEntry())
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Only StateConnection overrides ConnectionSuccess; in any other state the base throws.
    /// </summary>
    private void Connection_Connected(object sender, EventArgs e)
    {
      using (CLogTrace.FunctionEntry())
        this._State.ConnectionSuccess(this);
    }

    /// <summary>
    /// A disconnect is reported with the error text "Disconnected"; only StateConnection and
    /// StateCreateNewUser accept it.
    /// </summary>
    private void Connection_Disconnected(object sender, EventArgs e)
    {
      using (CLogTrace.FunctionEntry())
        this._State.ConnectionFailed(this, "Disconnected");
    }

    private void Connection_Message(object sender, MessageEventArgs e)
    {
      using (CLogTrace.FunctionEntry())
      {
        // Any message that is not a user-account CreateResponse is ignored, so other traffic on
        // the same connection does not end the request.
        if (e.UserAccountMessage == null || !e.UserAccountMessage.ieMessageType.Present || (e.UserAccountMessage.ieMessageType.m_eMessageType.Value != UserAccountMessage.EMessageType.CreateResponse))
          return;
        // Anything other than a present Success response counts as failure. The error text is the
        // response's integer value, so a value of 3 gives "error 3".
        if (e.UserAccountMessage.ieUserResponse.Present && e.UserAccountMessage.ieUserResponse.m_eResponse.Value == UserAccountMessage.UserResponse.EResponse.Success)
          this._State.CreateNewUserSuccess(this);
        else
          this._State.CreateNewUserFailed(this, string.Format("error {0}", (object)Convert.ToInt32((object)e.UserAccountMessage.ieUserResponse.m_eResponse.Value)));
      }
    }

    /// <summary>
    /// StateNull.Start calls this before any connect or send, so the first event of the request is
    /// not missed. RemoveEventHandlers can detach with new delegates because delegate removal
    /// matches on target and method.
    /// </summary>
    private void AddEventHandlers()
    {
      using (CLogTrace.FunctionEntry())
      {
        vccb.connection.ConnectedEvent += new EventHandler(this.Connection_Connected);
        vccb.connection.DisconnectedEvent += new EventHandler(this.Connection_Disconnected);
        vccb.connection.MessageEvent += new MessageEventHandler(this.Connection_Message);
      }
    }

    private void RemoveEventHandlers()
    {
      using (CLogTrace.FunctionEntry())
      {
        vccb.connection.ConnectedEvent -= new EventHandler(this.Connection_Connected);
        vccb.connection.DisconnectedEvent -= new EventHandler(this.Connection_Disconnected);
        vccb.connection.MessageEvent -= new MessageEventHandler(this.Connection_Message);
      }
    }

    private void Connect()
    {
      lock (cynotor.ng.synchronization)
        vccb.connection.Start();
    }

    /// <summary>
    /// Runs after a successful create. It sends the lowercased Hash from cynotor.ng.encryption.md5
    /// of the password, and does nothing if either credential is empty.
    /// </summary>
    private void Logon()
    {
      lock (cynotor.ng.synchronization)
      {
        using (CLogTrace.FunctionEntry())
        {
          if (!(this._NewUser._Username != string.Empty) || !(this._NewUser._Password != string.Empty))
            return;
          vccb.account.Logon(this._NewUser._Username, cynotor.ng.encryption.md5.Get(this._NewUser._Password).Hash.ToLower());
        }
      }
    }

    private void Logoff()
    {
      lock (cynotor.ng.synchronization)
        vccb.account.Logoff();
    }

    private void Create()
    {
      using (CLogTrace.FunctionEntry())
      {
        // Returns without sending when a credential is empty, the country is not positive or the
        // connection is down.
        if (!(this._NewUser._Username != string.Empty) || !(this._NewUser._Password != string.Empty) || (this._NewUser._Country <= 0 || !vccb.connection.IsConnected))
          return;
        // The message is a shared singleton, so Clear drops the elements left from an earlier send
        // before this request's elements are marked Present and filled.
        UserAccountMessage.Instance.Clear();
        UserAccountMessage.Instance.ieMessageType.Present = true;
        UserAccountMessage.Instance.ieMessageType.m_eMessageType.Value = UserAccountMessage.EMessageType.Create;
        UserAccountMessage.Instance.ieUserInfo.Present = true;
        UserAccountMessage.Instance.ieUserInfo.m_cUserName.Value = this._NewUser._Username;
        UserAccountMessage.Instance.ieUserInfo.m_cPassword.Value = this._NewUser._Password;
        UserAccountMessage.Instance.ieCountry.Present = true;
        UserAccountMessage.Instance.ieCountry.m_iCountry.Value = this._NewUser._Country;
        UserAccountMessage.LabelInfo labelInfo = new UserAccountMessage.LabelInfo();
        labelInfo.Present = true;
        labelInfo.m_sDescription = (CStringField)this._NewUser._Description;
        labelInfo.m_uiBrand = (CUIntField)this._NewUser._Brand;
        labelInfo.m_uiProduct = (CUIntField)this._NewUser._Product;
        labelInfo.m_uiWxxProduct = (CUIntField)this._NewUser._WxxProduct;
        // Label info is a list; each Create call adds one entry to it.
        UserAccountMessage.Instance.ieLabelInfo.Add(labelInfo);
        UserAccountMessage.Instance.ieEmailAddress.Present = true;
        UserAccountMessage.Instance.ieEmailAddress.m_sEmailAddress.Value = this._NewUser._EmailAddress;
        UserAccountMessage.Instance.ieVersionInformation.Present = true;
        UserAccountMessage.Instance.ieVersionInformation.m_sApplicationId = (CStringField)vccb.ApplicationName;
        UserAccountMessage.Instance.ieVersionInformation.m_uiMajor = (CUIntField)(uint)vccb.ApplicationMajorVersion;
        UserAccountMessage.Instance.ieVersionInformation.m_uiMinor = (CUIntField)(uint)vccb.ApplicationMinorVersion;
        UserAccountMessage.Instance.ieVersionInformation.m_uiBuild = (CUIntField)(uint)vccb.ApplicationBuildNumber;
        UserAccountMessage.Instance.ieVersionInformation.m_ePlatform.Value = Enums.EPlatform.CSharp;
        UserAccountMessage.Instance.ieConnectionType.Present = true;
        string Description;
        // GetConnectionType returns the type and fills Description through its out parameter, and
        // both values are sent.
        UserAccountMessage.Instance.ieConnectionType.m_eConnectionType.Value = vccb._iMisc.GetConnectionType(out Description);
        UserAccountMessage.Instance.ieConnectionType.m_sDescription.Value = Description;
        UserAccountMessage.Instance.ieDeviceIdentifier.Present = true;
        UserAccountMessage.Instance.ieDeviceIdentifier.m_sDeviceIdentifier = (CStringField)vccb._iMisc.GetDeviceId();
        UserAccountMessage.Instance.ieDevicePlatformInformation.Present = true;
        UserAccountMessage.Instance.ieDevicePlatformInformation.m_sVersion = (CStringField)vccb._iMisc.GetOsVersion();
        UserAccountMessage.Instance.ieDeviceModelInformation.Present = true;
        // Manufacturer and model are joined with one space, so "A" and "B" become "A B".
        UserAccountMessage.Instance.ieDeviceModelInformation.m_sModel = (CStringField)string.Format("{0} {1}", (object)vccb._iMisc.GetDeviceManufacturer(), (object)vccb._iMisc.GetDeviceModel());
        // Only the send runs under the shared synchronization lock, as Connect, Logon and Logoff
        // do; the message is built outside the lock.
        lock (cynotor.ng.synchronization)
        {
          UserAccountMessage instance = UserAccountMessage.Instance;
          vccb.connection.Send(instance);
        }
      }
    }

    /// <summary>
    /// Every event defaults to throwing InvalidOperationException, so an event arriving in a step
    /// that does not expect it shows up as an exception. Subclasses keep no fields and work only on
    /// the context passed to them.
    /// </summary>
    private abstract class State
    {
      internal virtual bool Start(
        CreateNewUser context,
        NewUser newuser,
        CreateNewUser.ICreateNewUser iCreateNewUser)
      {
        throw new InvalidOperationException();
      }

      internal virtual void ConnectionSuccess(CreateNewUser context) => throw new InvalidOperationException();

      internal virtual void ConnectionFailed(CreateNewUser context, string Error) => throw new InvalidOperationException();

      internal virtual void AccountLogoffSuccess(CreateNewUser context) => throw new InvalidOperationException();

      internal virtual void AccountLogoffFailed(CreateNewUser context, string Error) => throw new InvalidOperationException();

      internal virtual void CreateNewUserSuccess(CreateNewUser context) => throw new InvalidOperationException();

      internal virtual void CreateNewUserFailed(CreateNewUser context, string Error) => throw new InvalidOperationException();
    }

    private class StateNull : CreateNewUser.State
    {
      private static CreateNewUser.StateNull _instance = new CreateNewUser.StateNull();

      internal static CreateNewUser.StateNull Instance => CreateNewUser.StateNull._instance;

      internal override bool Start(
        CreateNewUser context,
        NewUser newuser,
        CreateNewUser.ICreateNewUser iCreateNewUser)
      {
        using (CLogTrace.FunctionEntry())
        {
          // Create sends nothing for such a user, so no answer would ever come.
          if (newuser._Username == string.Empty || newuser._Password == string.Empty || newuser._Country <= 0)
            return false;
          // Handlers are added and the callback stored before any action that can raise events or
          // end the request.
          context.AddEventHandlers();
          context._NewUser = newuser;
          context._iCreateNewUser = iCreateNewUser;
          // There are three entry paths. A logged-on account goes through logoff first. An
          // existing connection gets the create at once. Otherwise the code connects and waits for
          // the connected event.
          if (vccb.account.IsLoggedOn)
          {
            context.Logoff();
            context.state = CreateNewUser.StateAccountLogoff.Instance;
            // Logoff is done on return (the connection closed too).
            context._State.AccountLogoffSuccess(context);
            return true;
          }
          if (vccb.connection.IsConnected)
          {
            context.Create();
            context.state = CreateNewUser.StateCreateNewUser.Instance;
            return true;
          }
          context.Connect();
          context.state = CreateNewUser.StateConnection.Instance;
          return true;
        }
      }
    }

    private class StateConnection : CreateNewUser.State
    {
      private static CreateNewUser.StateConnection _instance = new CreateNewUser.StateConnection();

      internal static CreateNewUser.StateConnection Instance => CreateNewUser.StateConnection._instance;

      /// <summary>
      /// A connection failure ends the request: it notifies the caller, drops the callback,
      /// unsubscribes and returns to StateNull, so Start can be called again.
      /// </summary>
      internal override void ConnectionFailed(CreateNewUser context, string Error)
      {
        using (CLogTrace.FunctionEntry())
        {
          context._iCreateNewUser.Failed(Error);
          context._iCreateNewUser = null;
          context.RemoveEventHandlers();
          context.state = CreateNewUser.StateNull.Instance;
        }
      }

      internal override void ConnectionSuccess(CreateNewUser context)
      {
        using (CLogTrace.FunctionEntry())
        {
          // Repeats the logged-on check from StateNull.Start. When logged on, the request goes
          // through StateAccountLogoff, whose success handler either creates or reconnects.
          if (vccb.account.IsLoggedOn)
          {
            context.Logoff();
            context.state = CreateNewUser.StateAccountLogoff.Instance;
            // Logoff is done on return (the connection closed too).
            context._State.AccountLogoffSuccess(context);
          }
          else
          {
            context.Create();
            context.state = CreateNewUser.StateCreateNewUser.Instance;
          }
        }
      }
    }

    private class StateAccountLogoff : CreateNewUser.State
    {
      private static CreateNewUser.StateAccountLogoff _instance = new CreateNewUser.StateAccountLogoff();

      internal static CreateNewUser.StateAccountLogoff Instance => CreateNewUser.StateAccountLogoff._instance;

      /// <summary>
      /// A logoff failure ends the request the same way a connection failure does.
      /// </summary>
      internal override void AccountLogoffFailed(CreateNewUser context, string Error)
      {
        using (CLogTrace.FunctionEntry())
        {
          context._iCreateNewUser.Failed(Error);
          context._iCreateNewUser = null;
          context.RemoveEventHandlers();
          context.state = CreateNewUser.StateNull.Instance;
        }
      }

      internal override void AccountLogoffSuccess(CreateNewUser context)
      {
        using (CLogTrace.FunctionEntry())
        {
          // Picks the next step from the current connection state: send the create now, or
          // reconnect through StateConnection.
          if (vccb.connection.IsConnected)
          {
            context.Create();
            context.state = CreateNewUser.StateCreateNewUser.Instance;
          }
          else
          {
            context.Connect();
            context.state = CreateNewUser.StateConnection.Instance;
          }
        }
      }
    }

    private class StateCreateNewUser : CreateNewUser.State
    {
      private static CreateNewUser.StateCreateNewUser _instance = new CreateNewUser.StateCreateNewUser();

      internal static CreateNewUser.StateCreateNewUser Instance => CreateNewUser.StateCreateNewUser._instance;

      /// <summary>
      /// The "error N" text built in Connection_Message is passed straight to the caller.
      /// </summary>
      internal override void CreateNewUserFailed(CreateNewUser context, string Error)
      {
        using (CLogTrace.FunctionEntry())
        {
          context._iCreateNewUser.Failed(Error);
          context._iCreateNewUser = null;
          context.RemoveEventHandlers();
          context.state = CreateNewUser.StateNull.Instance;
        }
      }

      internal override void CreateNewUserSuccess(CreateNewUser context)
      {
        using (CLogTrace.FunctionEntry())
        {
          // The caller is told first. Handlers are then removed so later connection events no
          // longer reach this state machine, and Logon then signs in with the credentials just
          // created.
          context._iCreateNewUser.Success();
          context._iCreateNewUser = null;
          context.RemoveEventHandlers();
          context.Logon();
          context.state = CreateNewUser.StateNull.Instance;
        }
      }

      /// <summary>
      /// A disconnect while waiting for the response ends the request with the error
      /// "Disconnected".
      /// </summary>
      internal override void ConnectionFailed(CreateNewUser context, string Error)
      {
        using (CLogTrace.FunctionEntry())
        {
          context._iCreateNewUser.Failed(Error);
          context._iCreateNewUser = null;
          context.RemoveEventHandlers();
          context.state = CreateNewUser.StateNull.Instance;
        }
      }
    }

    /// <summary>
    /// Supplied to Start. When a request ends, Success or Failed is called from whichever event
    /// handler ends it.
    /// </summary>
    public interface ICreateNewUser
    {
      void Success();

      void Failed(string Error);
    }
  }
}
