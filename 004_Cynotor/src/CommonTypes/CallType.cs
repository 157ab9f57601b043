/*
 * Defines CallType, a set of named call and message kinds, each with an integer value written out
 * from 0 to 42. Because every value is explicit, adding or reordering members does not shift
 * existing numbers. Unknown is 0, which is also the value an unset CallType field holds.
 */
namespace Cynotor.CommonTypes
{
    public enum CallType
    {
        Unknown = 0,
        PSTNIn = 1,
        PSTNOut = 2,
        P2PIn = 3,
        P2POut = 4,
        PSTNOutForwarded = 5,
        PSTNInForwarded = 6,
        SipP2POut = 7,
        ClickToCallASide = 8,
        ClickToCallBSide = 9,
        SMS = 10,
        Click2Call = 11,
        SipP2PIn = 12,
        CarrierOut = 13,
        SMSCost = 14,
        PSTNInSip = 15,
        PSTNOutSip = 16,
        PSTNInForwardedSip = 17,
        PSTNOutForwardedSip = 18,
        WebCallASide = 19,
        WebCallBSide = 20,
        PhoneNumberVerificationCall = 21,
        WebSMSCost = 22,
        UrlSMSCost = 23,
        SMSCallBackASide = 24,
        SMSCallBackBSide = 25,
        MobileSmsCost = 26,
        MobileCallASide = 27,
        MobileCallBSide = 28,
        MobileGeoCall = 29,
        PSTNOutH323 = 30,
        PSTNOutPlugin = 31,
        MobileGeoCallBlackBerry = 32,
        MobileGeoCallSymbian = 33,
        PhoneNrVerificationByNarrator = 34,
        GeoCall = 35,
        CallingCard = 36,
        GeoCallMyGeoNumber = 37,
        CallingCardMyGeoNumber = 38,
        GeoCallCallbackASide = 39,
        GeoCallCallbackBSide = 40,
        CallingCardCallbackASide = 41,
        CallingCardCallbackBSide = 42
    };
}
