/*
 * Persists three kinds of call record and SMS records, and updates SMS status by id.
 */
using Cynotor.Vccb.Session.Call;
using Cynotor.Vccb.Session.Messaging;

namespace Cynotor.Vccb
{
    public interface IStorage
    {
        void Store(Voip call);

        void Store(Callback call);

        void Store(GeoCall call);

        void Store(Sms sms);

        void Update( uint smsid, int status );
    }
}
