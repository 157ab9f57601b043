namespace VoipCommonCodeBase.Extension.Version
{
    /// <summary>
    /// Name and version constants of this extension library.
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// Library name.
        /// </summary>
        public const string LIBRARY_NAME = "cynotor.vccb.extensions";

        /// <summary>
        /// Library version.
        /// </summary>
        public const int LIBRARY_VERSION = 3;
    }
}
