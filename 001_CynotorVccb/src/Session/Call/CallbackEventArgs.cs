/*
 * Event argument types for Callback sessions: a base that carries the Callback raising the event,
 * plus subclasses for charge information and state changes. The constructors are internal, so only
 * this assembly creates these objects. Every property has a private setter, so each value is fixed
 * once the object is built.
 */
using System;
namespace Cynotor.Vccb.Session.Call
{
  public class CallbackEventArgs : EventArgs
  {
    public Callback Session { get; private set; }

    internal CallbackEventArgs( Callback Session )
    {
      this.Session = Session;
    }
  }

  public class CallbackChargeInfoEventArgs : CallbackEventArgs
  {
    public String CurrencySymbol { get; private set; }

    public class ChargeInfo
    {
      public Decimal SetupCharge { get; private set; }
      public Decimal Tariff { get; private set; }

      internal ChargeInfo( Decimal SetupCharge, Decimal Tariff )
      {
        this.SetupCharge = SetupCharge;
        this.Tariff = Tariff;
      }
    }
    /// <summary>
    /// ASide and BSide each pair a setup charge with a tariff and share the one CurrencySymbol. The
    /// constructor builds them from four flat decimals, A side first and then B side.
    /// </summary>
    public ChargeInfo ASide { get; private set; }
    public ChargeInfo BSide { get; private set; }
    internal CallbackChargeInfoEventArgs( Callback Session, String CurrencySymbol, Decimal ASideSetupCharge, Decimal ASideTariff, Decimal BSideSetupCharge, Decimal BSideTariff )
      : base( Session )
    {
      this.CurrencySymbol = CurrencySymbol;

      ASide = new ChargeInfo( ASideSetupCharge, ASideTariff );
      BSide = new ChargeInfo( BSideSetupCharge, BSideTariff );
    }
  }

  public class CallbackStateChangedEventArgs : CallbackEventArgs
  {
    public Callback.StateEnum OldState { get; private set; }
    public Callback.StateEnum NewState { get; private set; }
    internal CallbackStateChangedEventArgs( Callback Session, Callback.StateEnum OldState, Callback.StateEnum NewState )
      : base( Session )
    {
      this.OldState = OldState;
      this.NewState = NewState;
    }
  }
}
