namespace Cynotor.Ng.Documentation.Example
{
    /// <summary>
    /// Sample of the framework's API style: Start hands back a system reference that Cancel takes.
    /// </summary>
    public interface Example
    {
        void Start(IExample interFace, object clientReference, out object systemReference, string optionalData1, int optionalData2);
        void Cancel(object systemReference);
    }

    public interface IExample
    {
        void Success(object systemReference, object clientReference);
        void Failed(object systemReference, object clientReference, string description);
    }
}
