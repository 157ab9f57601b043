using Cynotor.Ng.Messaging;
// ReSharper disable InconsistentNaming

namespace Cynotor.Ng.Connections.Private
{
    /// <summary>
    /// Identification message; the fields documented as by EN50170 are laid out as that standard
    /// defines them.
    /// </summary>
    public class IdentificationMessage : CMessage
    {

        public Identification ieIdentification;

        public class Identification : CIE
        {
            public Identification()
            {
                // Reserved is initialised to 0.
                iReserved = 0;
            }
            public CStringField sHostName;
            /// <summary>
            /// As By EN50170
            /// </summary>
            public CIntField    iReserved;
            /// <summary>
            /// As By EN50170
            /// </summary>
            public CStringField sApplication;
            /// <summary>
            /// As By EN50170
            /// </summary>
            public CStringField sInstance;
            /// <summary>
            /// As By EN50170
            /// </summary>
            public CIntField    iInstance;
            public CStringField sVersion;
        }
    }
}
