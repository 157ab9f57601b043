/*
 * Runs a label query over vccb.connection as a small state machine with three states: idle
 * (StateNull), waiting for the connection (StateConnection) and waiting for the reply
 * (StateLabelQuery). Start subscribes to the connection events. If the connection is already up,
 * it sends the query at once; otherwise it starts the connection and sends the query when
 * Connected fires. A LabelQuery reply is turned into a LabelList and given to the caller's
 * Success. Missing label info or a disconnect goes to Failed. After Success or Failed the callback
 * is dropped, the handlers are removed and the state returns to StateNull, so the same instance
 * can be started again.
 */
using Messages;
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Vccb.Labels;

namespace Cynotor.Vccb.Session.Account
{
  public class LabelQuery
  {
    /// <summary>
    /// Callback for the running query; it is set in Start and set to null when the query ends.
    /// </summary>
    private LabelQuery.ILabelQuery _iLabelQuery;
    /// <summary>
    /// Starts idle, and only StateNull overrides Start, so calling Start again while a query runs
    /// throws InvalidOperationException.
    /// </summary>
    private LabelQuery.State _State = LabelQuery.StateNull.Instance;

    public LabelQuery()
    {
      using (CLogTrace.FunctionEntry())
      {
      }
    }

    public bool Start(LabelQuery.ILabelQuery iLabelQuery)
    {
      bool flag;
      using (CLogTrace.FunctionEntry())
        flag = this._State.Start(this, iLabelQuery);
      return flag;
    }

    /// <summary>
    /// The setter traces both states and throws if the new state equals the current one, so each
    /// transition must move to a different state object.
    /// </summary>
    private LabelQuery.State state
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

    /// <summary>
    /// A connect error is not turned into a state event; this handler throws instead of reporting
    /// through the callback.
    /// </summary>
    private void Connection_ConnectError(object sender, Connection.ConnectErrorEventArgs e)
    {
      using (CLogTrace.FunctionEntry())
        throw new InvalidOperationException();
    }

    private void Connection_Connected(object sender, EventArgs e)
    {
      using (CLogTrace.FunctionEntry())
        this._State.ConnectionSuccess(this);
    }

    /// <summary>
    /// A disconnect is reported to the current state as a failure with the text "Disconnected".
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
        // Only account messages with a present type element equal to LabelQuery are handled; any
        // other message arriving on the connection is ignored.
        if (e.UserAccountMessage == null || !e.UserAccountMessage.ieMessageType.Present || (e.UserAccountMessage.ieMessageType.m_eMessageType.Value != UserAccountMessage.EMessageType.LabelQuery))
          return;
        if (e.UserAccountMessage.ieLabelInfo.Present)
        {
          // Each received LabelInfo element is converted and added to the list in the order it was
          // received.
          Labels.LabelList labelList = new Labels.LabelList();
          foreach (UserAccountMessage.LabelInfo labelInfo in e.UserAccountMessage.ieLabelInfo)
            labelList.Add(labelInfo.Convert());
          this._State.LabelQuerySuccess(this, labelList);
        }
        else
          this._State.LabelQueryFailed(this, "Label info is not present");
      }
    }

    /// <summary>
    /// Subscribes this instance to the four connection events; it must be balanced by
    /// RemoveEventHandlers, or the shared connection keeps calling this instance.
    /// </summary>
    private void AddEventHandlers()
    {
      using (CLogTrace.FunctionEntry())
      {
        vccb.connection.ConnectErrorEvent += new Connection.ConnectErrorEventHandler(this.Connection_ConnectError);
        vccb.connection.ConnectedEvent += new EventHandler(this.Connection_Connected);
        vccb.connection.DisconnectedEvent += new EventHandler(this.Connection_Disconnected);
        vccb.connection.MessageEvent += new MessageEventHandler(this.Connection_Message);
      }
    }

    private void RemoveEventHandlers()
    {
      using (CLogTrace.FunctionEntry())
      {
        // New delegates built from the same method and target compare equal to the ones added, so
        // these lines remove the earlier subscriptions.
        vccb.connection.ConnectErrorEvent -= new Connection.ConnectErrorEventHandler(this.Connection_ConnectError);
        vccb.connection.ConnectedEvent -= new EventHandler(this.Connection_Connected);
        vccb.connection.DisconnectedEvent -= new EventHandler(this.Connection_Disconnected);
        vccb.connection.MessageEvent -= new MessageEventHandler(this.Connection_Message);
      }
    }

    /// <summary>
    /// Starting the connection is done under the shared synchronization lock.
    /// </summary>
    private void Connect()
    {
      lock (cynotor.ng.synchronization)
      {
        using (CLogTrace.FunctionEntry())
          vccb.connection.Start();
      }
    }

    private void Query()
    {
      using (CLogTrace.FunctionEntry())
      {
        // When not connected this returns without sending, yet the caller still moves to
        // StateLabelQuery.
        if (!vccb.connection.IsConnected)
          return;
        // The shared UserAccountMessage.Instance is cleared first, so the query carries only the
        // message type element set below.
        UserAccountMessage.Instance.Clear();
        UserAccountMessage.Instance.ieMessageType.Present = true;
        UserAccountMessage.Instance.ieMessageType.m_eMessageType.Value = UserAccountMessage.EMessageType.LabelQuery;
        lock (cynotor.ng.synchronization)
        {
          UserAccountMessage instance = UserAccountMessage.Instance;
          vccb.connection.Send(instance);
        }
      }
    }

    /// <summary>
    /// Every event throws by default, so each state overrides only the events that are valid in it.
    /// </summary>
    private abstract class State
    {
      internal virtual bool Start(LabelQuery context, LabelQuery.ILabelQuery iLabelQuery) => throw new InvalidOperationException();

      internal virtual void ConnectionSuccess(LabelQuery context) => throw new InvalidOperationException();

      internal virtual void ConnectionFailed(LabelQuery context, string Error) => throw new InvalidOperationException();

      internal virtual void LabelQuerySuccess(LabelQuery context, Labels.LabelList labelList) => throw new InvalidOperationException();

      internal virtual void LabelQueryFailed(LabelQuery context, string Error) => throw new InvalidOperationException();
    }

    private class StateNull : LabelQuery.State
    {
      /// <summary>
      /// One shared instance per state serves every LabelQuery; states hold no data and act on the
      /// context passed in.
      /// </summary>
      private static LabelQuery.StateNull _instance = new LabelQuery.StateNull();

      internal static LabelQuery.StateNull Instance => LabelQuery.StateNull._instance;

      internal override bool Start(LabelQuery context, LabelQuery.ILabelQuery iLabelQuery)
      {
        using (CLogTrace.FunctionEntry())
        {
          // Handlers are attached before Connect is called, so the Connected event reaches this
          // instance.
          context.AddEventHandlers();
          // Already connected: send the query now and wait for the reply. Otherwise store the
          // callback, start the connection and wait for it.
          if (vccb.connection.IsConnected)
          {
            context._iLabelQuery = iLabelQuery;
            context.Query();
            context.state = LabelQuery.StateLabelQuery.Instance;
            return true;
          }
          context._iLabelQuery = iLabelQuery;
          context.Connect();
          context.state = LabelQuery.StateConnection.Instance;
          return true;
        }
      }
    }

    private class StateConnection : LabelQuery.State
    {
      private static LabelQuery.StateConnection _instance = new LabelQuery.StateConnection();

      internal static LabelQuery.StateConnection Instance => LabelQuery.StateConnection._instance;

      /// <summary>
      /// The connection dropped before the query was sent: report the failure, release the
      /// callback, unsubscribe and go idle.
      /// </summary>
      internal override void ConnectionFailed(LabelQuery context, string Error)
      {
        using (CLogTrace.FunctionEntry())
        {
          context._iLabelQuery.Failed(Error);
          context._iLabelQuery = null;
          context.RemoveEventHandlers();
          context.state = LabelQuery.StateNull.Instance;
        }
      }

      /// <summary>
      /// Once connected, the query is sent and the machine waits for the reply.
      /// </summary>
      internal override void ConnectionSuccess(LabelQuery context)
      {
        using (CLogTrace.FunctionEntry())
        {
          context.Query();
          context.state = LabelQuery.StateLabelQuery.Instance;
        }
      }
    }

    private class StateLabelQuery : LabelQuery.State
    {
      private static LabelQuery.StateLabelQuery _instance = new LabelQuery.StateLabelQuery();

      internal static LabelQuery.StateLabelQuery Instance => LabelQuery.StateLabelQuery._instance;

      internal override void LabelQueryFailed(LabelQuery context, string Error)
      {
        using (CLogTrace.FunctionEntry())
        {
          context._iLabelQuery.Failed(Error);
          context._iLabelQuery = null;
          context.RemoveEventHandlers();
          context.state = LabelQuery.StateNull.Instance;
        }
      }

      /// <summary>
      /// The label list goes to the caller, and then the instance resets to idle so it can be
      /// started again.
      /// </summary>
      internal override void LabelQuerySuccess(LabelQuery context, Labels.LabelList labelList)
      {
        using (CLogTrace.FunctionEntry())
        {
          context._iLabelQuery.Success(labelList);
          context._iLabelQuery = null;
          context.RemoveEventHandlers();
          context.state = LabelQuery.StateNull.Instance;
        }
      }

      /// <summary>
      /// A disconnect while waiting for the reply ends the query the same way as a failed reply.
      /// </summary>
      internal override void ConnectionFailed(LabelQuery context, string Error)
      {
        using (CLogTrace.FunctionEntry())
        {
          context._iLabelQuery.Failed(Error);
          context._iLabelQuery = null;
          context.RemoveEventHandlers();
          context.state = LabelQuery.StateNull.Instance;
        }
      }
    }

    /// <summary>
    /// Receives the outcome of a started query; after either call, LabelQuery no longer holds a
    /// reference to it.
    /// </summary>
    public interface ILabelQuery
    {
      void Success(Labels.LabelList labelList);

      void Failed(string Error);
    }
  }
}
