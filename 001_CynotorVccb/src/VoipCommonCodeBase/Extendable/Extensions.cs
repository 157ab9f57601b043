/*
 * Holds the pluggable Audio implementation in a public field.
 */
namespace VoipCommonCodeBase.Extendable
{
    public class Extensions
    {
        public Audio audio;
    }
}
