namespace Cynotor.Ng.Connections.Http
{
    /// <summary>
    /// Provides a client interface for interacting with a http server using http standards
    /// </summary>
    /// <example>
    /// <code>
    /// use http sample
    /// </code>
    /// </example>
    public interface Http
    {
        /// <summary>
        /// Returns the singelton object for interacting with this interface
        /// </summary>
        Client.Client client { get; }
    }
}
