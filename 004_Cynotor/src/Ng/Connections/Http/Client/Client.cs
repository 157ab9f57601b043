namespace Cynotor.Ng.Connections.Http.Client
{
    /// <summary>
    /// Provides a client interface for interacting with a http server using http standards
    /// </summary>
    /// <example>
    /// <code>
    /// use http sample
    /// </code>
    /// </example>
    public interface Client
    {
        /// <summary>
        /// Returns the singelton object for interacting with this interface
        /// </summary>
        Post.HttpPost post { get;  }

        /// <summary>
        /// Returns the singleton object for sending GET requests.
        /// </summary>
        Get.HttpGet get { get; }
    }
}
