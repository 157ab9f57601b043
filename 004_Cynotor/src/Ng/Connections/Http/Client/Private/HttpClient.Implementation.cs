namespace Cynotor.Ng.Connections.Http.Client.Private
{
    /// <summary>
    /// Provides a client interface for interacting with a http server using http standards
    /// </summary>
    /// <example>
    /// <code>
    /// use http sample
    /// </code>
    /// </example>
    internal class ClientImplementation : Cynotor.Ng.Connections.Http.Client.Client
    {
        ///<summary>Returns an instance of this class</summary>
        public static readonly ClientImplementation Instance = new ClientImplementation();

        ///<summary>Returns the singelton object for interacting with this interface</summary>
        public Cynotor.Ng.Connections.Http.Client.Post.HttpPost post
        {
            // Always returns the same process-wide POST implementation. Per-request state lives in
            // the instances that it creates.
            get
            {
                return Cynotor.Ng.Connections.Http.Client.Post.Private.HttpPostImplementation.Instance;
            }
        }

        ///<summary>Returns the singelton object for interacting with this interface</summary>
        public Cynotor.Ng.Connections.Http.Client.Get.HttpGet get
        {
            // Always returns the same process-wide GET implementation.
            get
            {
                return Cynotor.Ng.Connections.Http.Client.Get.Private.HttpGetImplementation.Instance;
            }
        }

        public ClientImplementation()
        {

        }

    }
}
