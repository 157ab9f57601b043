using System;
using System.Collections.Generic;
using Cynotor.Ng.Connections.Http.Client.Post;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.Connections.Http.Client.Post.Private
{
    /// <summary>
    /// Provides a client interface for interacting with a http server using http standards
    /// </summary>
    /// <example>
    /// <code>
    /// use http sample
    /// </code>
    /// </example>
    internal class HttpPostImplementation : HttpPost
    {
        /// <summary>
        /// Returns an instance of this class
        /// </summary>
        public static readonly HttpPostImplementation Instance = new HttpPostImplementation();

        /// <summary>
        /// Hidden constructor so the only way of instanciating the class are using the static reference
        /// </summary>
        protected HttpPostImplementation()
        {

        }

        /// <summary>
        /// Typed POST without a client certificate. The returned instance is the handle for this
        /// request.
        /// </summary>
        public Object Start<TMessage>(IHttpPost<TMessage> interfaceHttpPost, object
            clientReference, String uriRequest, TMessage message)
            where TMessage : CMessage, new()
        {
            var instance = new HttpPostInstance<TMessage>();
            instance.Start(interfaceHttpPost, clientReference, uriRequest, message, null);
            return instance;
        }

		public Object Start<TMessage>(IHttpPost<TMessage> interfaceHttpPost, object clientReference, String uriRequest, TMessage message, String useClientCertificate)
			where TMessage : CMessage, new()
		{
			var instance = new HttpPostInstance<TMessage>();
			instance.Start(interfaceHttpPost, clientReference, uriRequest, message, useClientCertificate);
			return instance;
		}

        /// <summary>
        /// Each call creates its own instance, so concurrent requests share no state apart from the
        /// lock used around callbacks.
        /// </summary>
        public Object Start(IHttpPost interfaceHttpPost, object clientReference,
                                    String uriRequest, Byte[] postContent, String contentType)
        {
            var instance = new HttpPostInstance();
            instance.Start(interfaceHttpPost, clientReference, uriRequest, postContent, contentType, null, null);
            return instance;
        }

        /// <summary>
        /// Form POST. The dictionary is URL-encoded into the body, and a null or empty dictionary
        /// sends no body.
        /// </summary>
        public Object Start(IHttpPost interfaceHttpPost, object clientReference,
                            String uriRequest, Dictionary<String, String> postVariables)
        {
            var instance = new HttpPostInstance();
            instance.Start(interfaceHttpPost, clientReference, uriRequest, postVariables, null);
            return instance;
        }
    }
}
