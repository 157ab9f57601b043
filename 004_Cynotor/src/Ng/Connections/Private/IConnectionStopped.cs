namespace Cynotor.Ng.Connections.Private
{
    /// <summary>
    /// Tells the owner of a connection that it has ended.
    /// </summary>
    internal interface IConnectionStopped
    {
        void Stopped(object connectionInstance, bool abnormal, string reason);
    }
}
