/*
 * Constants that identify the library by name and version number.
 */
namespace Cynotor.Vccb.Version
{
    public class VersionInfo
    {
        public const string LIBRARY_NAME = "cynotor.vccb";
        public const int LIBRARY_VERSION = 5;
    }
}
