/*
 * Carries out one HTTP POST per instance on a pool thread and reports the result through
 * callbacks. HttpPostInstance stores the request settings and builds a form body when given a
 * dictionary. Its worker thread then creates the request, attaches an optional client certificate
 * and extra headers, writes the body, reads the whole response, and calls IHttpPost under the
 * shared synchronization lock while the callback is still set. HttpPostInstance<TMessage> sits in
 * front of it: it encodes a CMessage as the body, registers itself as the byte-level callback, and
 * decodes the response bytes into a new TMessage before passing it on.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;

using Cynotor.Ng.Connections.Ssl.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.ThreadPool;

using static cynotor.ng;

namespace Cynotor.Ng.Connections.Http.Client.Post.Private
{
    internal class HttpPostInstance
    {
        /// <summary>
        /// Stores every argument in fields before starting the worker thread, so the thread sees
        /// this call's values; a null postContent sends no body.
        /// </summary>
        public void Start(IHttpPost interfaceHttpPost, object clientReference, String uriRequest, byte[] postContent, String contentType, String useClientCertificate, Dictionary<String, String> headerCollection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.HttpPost, this))
            {
                CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post request to:{0}", uriRequest);

                _InterfaceHttpPost = interfaceHttpPost;
                _ClientReference = clientReference;
                _UriRequest = uriRequest;
                _PostContent = postContent;
                _ContentType = contentType;
                _UseClientCertificate = useClientCertificate;
                _HeaderCollection = headerCollection;

                threadpool.StartThread("Http Post request", () => StartInternalThread());
            }
        }

        public void Start(IHttpPost interfaceHttpPost, object clientReference, String uriRequest, Dictionary<String, String> postVariables, String useClientCertificate)
        {
            // A null or empty dictionary sends the request with no body at all.
            if (postVariables == null || postVariables.Count == 0)
            {
                Start(interfaceHttpPost, clientReference, uriRequest, null, "application/x-www-form-urlencoded;charset=UTF-8", useClientCertificate, null);
                return;
            }

            var postContentBuilder = new System.Text.StringBuilder();

            var nItr = 0;
            foreach (var keyvaluepair in postVariables)
            {
                // nItr counts the pairs so only the last one is written without a trailing '&'.
                // Keys are written as given and values go through UrlEncode, so {a: "x y", b: "1"}
                // gives "a=x+y&b=1".
                if (++nItr == postVariables.Count)
                {
                    postContentBuilder.AppendFormat("{0}={1}", keyvaluepair.Key, System.Web.HttpUtility.UrlEncode(keyvaluepair.Value));
                }
                else
                {
                    postContentBuilder.AppendFormat("{0}={1}&", keyvaluepair.Key, System.Web.HttpUtility.UrlEncode(keyvaluepair.Value));
                }
            }
            // _Encode turns the body into bytes as ASCII.
            Start(interfaceHttpPost, clientReference, uriRequest, _Encode.GetBytes(postContentBuilder.ToString()), "application/x-www-form-urlencoded;charset=UTF-8", useClientCertificate, null);
        }

        /// <summary>
        /// Only clears the callback; the worker thread still finishes, but each notification checks
        /// _InterfaceHttpPost under the lock and is skipped once it is null. For the typed wrapper
        /// this also silences its callbacks, since the base callback is the wrapper itself.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.HttpPost, this))
            {
                _InterfaceHttpPost = null;
            }
        }

        private void StartInternalThread()
        {
            HttpWebRequest request;
            WebResponse response = null;
            byte[] responseContent = null;

            try
            {
                // Create throws for a malformed URL or an unsupported scheme; that is reported as
                // a failure and the thread ends.
                request = (HttpWebRequest)WebRequest.Create(_UriRequest);
            }
            catch (Exception e)
            {
                lock (synchronization)
                {
                    if (_InterfaceHttpPost != null)
                    {
                        CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post returned error:{0}", e.Message);
                        _InterfaceHttpPost.IHttpPost_Fail(this, _ClientReference, e.Message);
                    }
                }
                return;
            }

            if (!String.IsNullOrEmpty(_UseClientCertificate))
            {
                X509Certificate2 certificate = null;
                lock (synchronization)
                {
                    certificate = CertificateStore.FindByName(_UseClientCertificate);
                    if (certificate == null)
                    {
                        if (_InterfaceHttpPost != null)
                        {
                            String sFail = String.Format("Post returned error:could not find specified client certificate:{0} in the certificate store(s) on this machine", _UseClientCertificate);
                            CLogTrace.Instance.FwTrace(Activity.HttpPost, sFail);
                            _InterfaceHttpPost.IHttpPost_Fail(this, _ClientReference, sFail);
                        }

                        return;
                    }
                }
                request.ClientCertificates.Add(certificate);
            }

            request.Method = "POST";
            request.ContentType = _ContentType;

            if (_HeaderCollection != null)
            {
                foreach (var entry in _HeaderCollection)
                {
                    request.Headers.Add(entry.Key, entry.Value);
                }
            }

            if (_PostContent != null)
            {
                // ContentLength is set before the request stream is opened, as HttpWebRequest
                // requires, and matches exactly the bytes written next.
                request.ContentLength = _PostContent.Length;

                try
                {
                    using (var requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(_PostContent, 0, _PostContent.Length);
                    }
                }
                catch (Exception e)
                {
                    lock (synchronization)
                    {
                        if (_InterfaceHttpPost != null)
                        {
                            CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post returned error:{0}", e.Message);
                            _InterfaceHttpPost.IHttpPost_Fail(this, _ClientReference, e.Message);
                        }
                    }
                    return;
                }
            }

            try
            {
                // GetResponse throws a WebException for error status codes, which the catch below
                // reports as a failure.
                response = request.GetResponse();
                var stream = (System.IO.Stream)response.GetResponseStream();

                // A known length is read into an exact-size buffer. An unknown length (-1) is read
                // to the end of the stream, byte for byte.
                if (response.ContentLength != -1)
                {
                    responseContent = new byte[response.ContentLength];
                    // ReadExactly throws if the stream ends before ContentLength bytes arrive, so
                    // a short body is reported as a failure rather than returned with zeros.
                    stream.ReadExactly(responseContent, 0, (int)response.ContentLength);
                }
                else
                {
                    var body = new System.IO.MemoryStream();
                    stream.CopyTo(body);
                    responseContent = body.ToArray();
                }
            }
            catch (Exception e)
            {
                // An error status comes as a WebException that holds the response.
                (response ?? (e as WebException)?.Response)?.Close();
                lock (synchronization)
                {
                    if (_InterfaceHttpPost != null)
                    {
                        CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post returned error:{0}", e.Message);
                        _InterfaceHttpPost.IHttpPost_Fail(this, _ClientReference, e.Message);
                    }
                }
                return;
            }


            // Closed after the callback, also when the callback throws.
            using (response)
            lock (synchronization)
            {
                if (_InterfaceHttpPost != null)
                {
                    CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post returned success");

                    // The headers are passed while the response is still open; the using around
                    // the lock closes it afterwards.
                    _InterfaceHttpPost.IHttpPost_Success(this, _ClientReference, responseContent, response.Headers);
                }
            }

        }


        /// <summary>
        /// Used only to turn the form body into bytes.
        /// </summary>
        private System.Text.ASCIIEncoding _Encode = new System.Text.ASCIIEncoding();


        private IHttpPost _InterfaceHttpPost;
        private object _ClientReference;
        private String _UriRequest;
        private byte[] _PostContent;
        private String _ContentType;
        private String _UseClientCertificate;
        private Dictionary<String, String> _HeaderCollection;
    }


    /// <summary>
    /// Implements IHttpPost explicitly and passes itself as the base callback, so the base's
    /// success and failure calls land in the two methods below.
    /// </summary>
    internal class HttpPostInstance<TMessage> : HttpPostInstance, IHttpPost
        where TMessage : CMessage, new()
    {
        public void Start(IHttpPost<TMessage> interfaceHttpPost, object clientReference, String uriRequest, TMessage message, String useClientCertificate)
        {
            // Encode fills EncodedBuffer; only its first EncodedBufferSize bytes are copied and
            // sent.
            message.Encode();

            var eContent = new byte[message.EncodedBufferSize];
            Array.Copy(message.EncodedBuffer, eContent, message.EncodedBufferSize);

            // Set before base.Start launches the worker thread, so the forwarding methods find it.
            _Interface = interfaceHttpPost;

            // Passes null headers. The body is sent with the fixed content type
            // "application/cynotor".
            base.Start(this, clientReference, uriRequest, eContent, "application/cynotor", useClientCertificate, null);
        }

        void IHttpPost.IHttpPost_Success(object systemRefHttpPost, object clientReference, byte[] contentResponse, WebHeaderCollection responseHeaders)
        {
            using (CLogTrace.FwFunctionEntry(Activity.HttpPost, this))
            {
                var responseMessage = new TMessage();

                // The base always passes a non-null array here, since both of its read paths
                // produce one; a body that does not decode becomes a failure instead of a success.
                if (!responseMessage.Decode(contentResponse, contentResponse.Length))
                {
                    CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post returned error:could not decode message from server");
                    _Interface.IHttpPost_Fail(systemRefHttpPost, clientReference, "could not decode message from server");
                    return;
                }

                _Interface.IHttpPost_Success(systemRefHttpPost, clientReference, (TMessage)responseMessage, responseHeaders);
            }
        }

        void IHttpPost.IHttpPost_Fail(object systemRefHttpPost, object clientReference, String failReason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.HttpPost, this))
            {
                CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post returned error:{0}", failReason);
                _Interface.IHttpPost_Fail(systemRefHttpPost, clientReference, failReason);
            }
        }

        /// <summary>
        /// The caller's typed callback; the base field holds this object instead.
        /// </summary>
        private IHttpPost<TMessage> _Interface;
    }
}
