using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.Connections.Http.Client.Post
{
    /// <summary>
    /// Provides a client interface for interacting with a http server using http standards
    /// </summary>
    /// <example>
    /// <code>
    /// use http sample
    /// </code>
    /// </example>
    public interface HttpPost
    {
        /// <summary>
        /// Sends a http post request
        /// </summary>
        /// <param name="interfaceHttpPost">Optional interface for result notifications, required if method onsuccess and onfail is implemented</param>
        /// <param name="clientReference">Optional associated cookie reference which is supplied back together with the callback response</param>
        /// <param name="uriRequest">Url to request</param>
        /// <param name="message">Message to send to the server where the call is a cynotor type call over http</param>
        /// <example>
        ///   <code>
        ///     httpClient.getHttpPost().Post(IHttpPost, null, url, request);
        ///   </code>
        /// </example>
        /// <returns>Returns an invocation reference which can be used to cancel the operation incase of timeout</returns>
        Object Start<TMessage>(IHttpPost<TMessage> interfaceHttpPost, object clientReference,
                                        String uriRequest, TMessage message)
            where TMessage : CMessage, new();

		/// <summary>
		/// Same as the typed Start, but it also presents the named client certificate from the
		/// certificate store. A certificate that is not found fails the request through
		/// IHttpPost_Fail.
		/// </summary>
		Object Start<TMessage>(IHttpPost<TMessage> interfaceHttpPost, object clientReference,
										String uriRequest, TMessage message, String useClientCertificate)
			where TMessage : CMessage, new();

        /// <summary>
        /// Sends raw bytes with the given content type. A null postContent sends no body, and no
        /// client certificate or extra headers are used.
        /// </summary>
        Object Start(IHttpPost interfaceHttpPost, object clientReference,
                             String uriRequest, Byte[] postContent, String contentType);

        /// <summary>
        /// Sends a http post request but with plain strings as content, ie no cynotor messages are used
        /// </summary>
        /// <param name="interfaceHttpPost">Optional interface for result notifications, required if method onsuccess and onfail is implemented</param>
        /// <param name="clientReference">Optional associated cookie reference which is supplied back together with the callback response</param>
        /// <param name="uriRequest">Url to request</param>
        /// <param name="postVariables">Variables placed in the request as a dictionary {variablekee, variableValue}</param>
        /// <example>
        ///   <code>
        ///     Example;
        ///     
        ///     httpClient.getHttpPost().Post(IHttpPost, null, url, request);
        ///   </code>
        /// </example>
        /// <returns>Returns an invocation reference which can be used to cancel the operation incase of timeout</returns>
        Object Start(IHttpPost interfaceHttpPost, object clientReference, String uriRequest,
                           Dictionary<String, String> postVariables);
    }


	/// <summary>
	/// Interface for callback of post requests
	/// </summary>
	/// <example>
	/// <code>
	/// use http sample for how to use this interface
	/// </code>
	/// </example>
	public interface IHttpPost<TResponse>
		where TResponse : CMessage
	{
		/// <summary>
		/// Called when a post request have succeeded
		/// </summary>
		/// <param name="systemRefHttpPost">The system instance of the call which may be used for Cancel</param>
		/// <param name="clientReference">Cookie associated with the unique post request </param>
		/// <param name="response">Cynotor message representing the response from the http server</param>
		/// <example>
		/// <code>
		/// implement this interface when using HttpProcess:Post
		/// </code>
		/// </example>
		void IHttpPost_Success(Object systemRefHttpPost, object clientReference, TResponse response, System.Net.WebHeaderCollection responseHeaders);

		/// <summary>
		/// Called when a post request have failed
		/// </summary>
		/// <param name="systemRefHttpPost">The system instance of the call which may be used for Cancel</param>
		/// <param name="clientReference">Cookie associated with the unique post request sent by the client</param>
		/// <param name="failReason">Text description why the call failed</param>
		void IHttpPost_Fail(Object systemRefHttpPost, object clientReference, String failReason);
	}


    /// <summary>
    /// Interface for callback of post requests
    /// </summary>
    /// <example>
    /// <code>
    /// use http sample for how to use this interface
    /// </code>
    /// </example>
    public interface IHttpPost
    {
        /// <summary>
        /// Called when a post request have succeeded
        /// </summary>
        /// <param name="systemRefHttpPost">The system instance of the call which may be used for Cancel</param>
        /// <param name="clientReference">Cookie associated with the unique post request </param>
        /// <param name="contentResponse">Content of the response from the http server</param>
        /// <example>
        /// <code>
        /// implement this interface when using HttpProcess:Post
        /// </code>
        /// </example>
        void IHttpPost_Success(Object systemRefHttpPost, object clientReference, byte[] contentResponse, WebHeaderCollection responseHeaders);


        /// <summary>
        /// Called when a post request have failed
        /// </summary>
        /// <param name="systemRefHttpPost">The system instance of the call which may be used for Cancel</param>
        /// <param name="clientReference">Cookie associated with the unique post request sent by the client</param>
        /// <param name="failReason">Text description why the call failed</param>
        /// <example>
        /// <code>
        /// implement this interface when using HttpProcess:Post
        /// </code>
        /// </example>
        void IHttpPost_Fail(Object systemRefHttpPost, object clientReference, String failReason);
    }
}
