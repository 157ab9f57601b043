namespace Cynotor.Enums
{
    /// <summary>
    /// The platform a client runs on. Messages carry it as a 32 bit number, so a member's value
    /// must never change.
    /// </summary>
    public enum EPlatform
    {
        CSharp = 0,
    }
}
