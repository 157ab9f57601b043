using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using Cynotor.Ng.Messaging;


namespace Cynotor.Ng.Connections.Http.Client.Post.Private
{
	/// <summary>
	/// Interface for the CYNOTOR.Http.Client.Post XSLT function interface.
	/// This interface contains methods to send a message over HTTP(S) in the
	/// client role.
	/// </summary>
	internal class HttpPostImplementation : HttpPost
	{
		protected HttpPostImplementation()
		{
            // The callback is set on the process-wide ServicePointManager, so it applies to every
            // HTTPS request that uses it, not only to these posts.
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertficate;
		}

        public void Start(IHttpPost interfaceHttpPost, object clientReference, out object systemReferencePost, string uriRequest, byte[] postContent, string contentType = "application/x-www-form-urlencoded;charset=UTF-8", string useClientCertificate = "", System.Collections.Generic.Dictionary<string, string> headerCollection = null)
        {
            var httpPostInstance  = new HttpPostInstance();
            // The instance is returned as the reference, which is what Cancel expects to be handed
            // back.
            systemReferencePost   = httpPostInstance;
            httpPostInstance.Start(interfaceHttpPost, clientReference, uriRequest, postContent, contentType, useClientCertificate, headerCollection);
        }


/*! <defgroup cynotor_function_http_client_post CYNOTOR.Http.Client.Post
	Sends the varibales present in the dictionary.
@xmlonly
  <Function name="CYNOTOR.Http.Client.Post">
    <Parameter name="uriRequest" type="string">
      Specifies the HTTP URI request on which this message will be send.
    </Parameter>
	<Parameter name="postVariables" type="string">
      Specifies the the variables and it's associated content that will send.
    </Parameter>
	<Parameter name="useClientCertificate" type="string">
      Specifies a client certificate with which to authenticate, this conforms to the option in CYNOTOR.Http.Client.Post.
    </Parameter>
  </Function>
@endxmlonly
*/
		public void Start(
			IHttpPost			interfaceHttpPost,
			object				clientReference,
			out object			systemReferencePost,
			string				uriRequest,
            System.Collections.Generic.Dictionary<string, string> postVariables,
			// Optional parameter see above.~
			string				useClientCertificate 
			= "")
		{
            HttpPostInstance httpPostInstance  = new HttpPostInstance();
            systemReferencePost = httpPostInstance;
            httpPostInstance.Start(interfaceHttpPost, clientReference, uriRequest, postVariables, useClientCertificate);
		}


/*! <defgroup cynotor_function_http_client_post CYNOTOR.Http.Client.Post
	Posts and serializes the message CMessage instance to the supplied uri.
@xmlonly
  <Function name="CYNOTOR.Http.Client.Post">
    <Parameter name="uriRequest" type="string">
      Specifies the HTTP URI request on which this message will be send.
    </Parameter>
	<Parameter name="message" type="object">
      The function parameter that is object, this will be handled as CMessage and send.
    </Parameter>
	<Parameter name="useClientCertificate" type="string">
      Specifies a client certificate with which to authenticate, this conforms to the option in CYNOTOR.Http.Client.Post.
    </Parameter>
  </Function>
@endxmlonly
*/
        public void Start<TMessage>(
            IHttpPost<TMessage>     interfaceHttpPost, 
            object                  clientReference, 
            out object              systemReferencePost, 
            string                  uriRequest, 
            TMessage                message,
// Optional parameter see above.~
            string                  useClientCertificate 
            = "") where TMessage : CMessage, new()
        {
            var httpPostInstance  = new HttpPostInstance<TMessage>();
            systemReferencePost   = httpPostInstance;
            httpPostInstance.Start(interfaceHttpPost, clientReference, uriRequest, message, useClientCertificate);
        }


		/// <summary>
		/// Stops sending the message.
		/// </summary>
		public void Cancel(
			object			systemReferencePost)
		{
			// Any other object throws, including null, so a reference that was already cleared by
			// the ref overload cannot be cancelled a second time.
			if (! (systemReferencePost is HttpPostInstance))
			{
				throw new Exception("The supplied systemreference is not a HttpPost systemreference");
            }
			((HttpPostInstance)systemReferencePost).Cancel();
		}

		/// <summary>
		/// Stops sending the message and sets the
		/// system reference to null.
		/// </summary>
		public void Cancel(
			ref object		systemReferencePost)
		{
			this.Cancel(systemReferencePost);
			systemReferencePost = null;
		}

        private static bool ValidateServerCertficate(object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                return true;

            // Chain errors are accepted only in a test environment. A name mismatch or a missing
            // certificate is still rejected there.
            if (CYNOTORInfo.RunningInTestEnvironment && sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
                return true;

            return false; // Don't allow the conenction
        }


		/// <summary>
		/// Created when the class first loads; the constructor then sets the global validation
		/// callback.
		/// </summary>
		public static readonly HttpPostImplementation Instance
			= new HttpPostImplementation();
	}
}
