using System;
using System.Linq;

namespace Cynotor.Ng.Connections.Http.Client.Get
{
    /// <summary>
    /// Provides a client interface for interacting with a http server using http standards
    /// </summary>
    /// <example>
    /// <code>
    /// use http sample
    /// </code>
    /// </example>
    public interface HttpGet
    {
        /// <summary>
        /// Sends a http get request
        /// </summary>
        /// <param name="interfaceHttpGet">Optional interface for result notifications, required if method onsuccess and onfail is implemented</param>
        /// <param name="clientReference">Optional associated cookie reference which is supplied back together with the callback response</param>
        /// <param name="systemReferenceGet">Returns an invocation reference which can be used to cancel the operation incase of timeout</param>
        /// <param name="uriRequest">Url to request</param>
        /// <param name="contentType">Optional content type of the request, default is text/html</param>
        /// <param name="useClientCertificate">Optional name of a client certificate in the certificate store to present with the request</param>
        /// <example>
        ///   <code>
        ///     httpClient.getHttpGet().Start(this, null, out invocationInstance, url);
        ///   </code>
        /// </example>
        void Start(IHttpGet interfaceHttpGet, object clientReference, out Object systemReferenceGet, String uriRequest, String contentType = "text/html", String useClientCertificate = "");


        /// <summary>
        /// Cancel suppresses later callbacks for the request, and throws if the handle did not come
        /// from Start.
        /// </summary>
        void Cancel(Object systemReferencePost);

        /// <summary>
        /// Same as Cancel, and also sets the caller's handle to null.
        /// </summary>
        void Cancel(ref Object systemReferencePost);
    }


    /// <summary>
    /// Interface for callback of get requests
    /// </summary>
    /// <example>
    /// <code>
    /// use http sample for how to use this interface
    /// </code>
    /// </example>
    public interface IHttpGet
    {
        /// <summary>
        /// Called when a get request have succeeded
        /// </summary>
        /// <param name="systemRefHttpGet">The system instance of the call which may be used for Cancel</param>
        /// <param name="clientReference">Cookie associated with the unique get request </param>
        /// <param name="contentResponse">Content of the response from the http server</param>
        /// <param name="responseHeaders">Headers of the response from the http server</param>
        void IHttpGet_Success(Object systemRefHttpGet, object clientReference, byte[] contentResponse, System.Net.WebHeaderCollection responseHeaders);


        /// <summary>
        /// Called when a get request have failed
        /// </summary>
        /// <param name="systemRefHttpGet">The system instance of the call which may be used for Cancel</param>
        /// <param name="clientReference">Cookie associated with the unique get request sent by the client</param>
        /// <param name="failReason">Text description why the call failed</param>
        void IHttpGet_Fail(Object systemRefHttpGet, object clientReference, String failReason);
    }
}
