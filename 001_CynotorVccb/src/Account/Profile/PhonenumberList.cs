/*
 * Phone number list that fills itself from a message array, copies item by item, and looks entries
 * up by number and type.
 */
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Messaging;

namespace Cynotor.Vccb.Account.Profile
{
    public class PhonenumberList: List<PhoneNrInfo>
    {
        public static implicit operator PhonenumberList( CIEArray<Messages.UserAccountMessage.PhoneNrInfo> source )
        {
            PhonenumberList PhoneNrs = new PhonenumberList();
            foreach ( Messages.UserAccountMessage.PhoneNrInfo Phone in source )
            {
                // Each message entry goes through PhoneNrInfo's implicit conversion here.
                PhoneNrs.Add( Phone );
            }
            return PhoneNrs;
        }

        public PhonenumberList Copy
        {
            get
            {
                PhonenumberList Result = new PhonenumberList();
                foreach ( PhoneNrInfo phone in this )
                {
                    Result.Add( phone.Copy );
                }
                return Result;
            }
        }

        public bool Contains( PhoneNrInfo phonenumberinfo )
        {
            // Entries match on PhoneNr plus PhoneNrType; Verified and CallerId are ignored. This
            // hides List.Contains, which still applies when called through a List reference.
            return ( this.Count( x => x.PhoneNr == phonenumberinfo.PhoneNr && x.PhoneNrType == phonenumberinfo.PhoneNrType ) > 0 );
        }
    }
}
