/*
 * Performs HTTP GET requests on pool threads and reports each outcome through an IHttpGet
 * callback. The singleton HttpGetImplementation creates one HttpGetInstance per request, starts it
 * and hands it back as the opaque reference that Cancel later takes. The instance copies its
 * arguments into fields. A worker thread then creates the request, attaches an optional client
 * certificate, waits for the response, reads the body and follows up to five redirects by calling
 * itself again. Each callback runs inside the shared synchronization lock and only while the
 * callback interface is still set, which is how Cancel silences a request.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using static cynotor.ng;
using Cynotor.Ng.Connections.Ssl.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.Connections.Http.Client.Get.Private
{
    /// <summary>
    /// Provides a client interface for interacting with a http server using http standards
    /// </summary>
    /// <example>
    /// <code>
    /// use http sample
    /// </code>
    /// </example>
    internal class HttpGetImplementation : HttpGet
    {
        public static readonly HttpGetImplementation Instance = new HttpGetImplementation();

        protected HttpGetImplementation()
        {

        }

        /// <summary>
        /// The request starts before systemReferenceGet is assigned, so a callback can arrive
        /// first; callbacks pass this same instance as their first argument, so it can be matched
        /// there.
        /// </summary>
        public void Start(IHttpGet interfaceHttpGet, object clientReference, out object systemReferenceGet, String uriRequest, String contentType = "text/html", String useClientCertificate = "")
        {
            var instance = new HttpGetInstance();
            ((HttpGetInstance)(instance)).Start(interfaceHttpGet, clientReference, uriRequest, contentType, useClientCertificate);
            systemReferenceGet = instance;
        }

        /// <summary>
        /// Any reference that is not an HttpGetInstance, null included, throws here.
        /// </summary>
        public void Cancel(Object systemReferencePost)
        {
            var instance = systemReferencePost as HttpGetInstance;
            if (instance == null)
            {
                throw new Exception("The supplied systemreference is not a HttpGet systemreference");
            }

            instance.Cancel();
        }

        /// <summary>
        /// Also clears the caller's variable so it no longer holds the reference.
        /// </summary>
        public void Cancel(ref Object systemReferencePost)
        {
            Cancel(systemReferencePost);
            systemReferencePost = null;
        }
    }

    /// <summary>
    /// HttpInstance should be regarded as a "Session" context 
    /// </summary>
    internal class HttpGetInstance
    {
        /// <summary>
        /// All fields are set before the worker thread starts, so the thread reads this call's
        /// values; _Redirects restarts at 0 for each Start.
        /// </summary>
        public void Start(IHttpGet interfaceHttpGet, object clientReference, String uriRequest, String contentType = "text/html", String useClientCertificate = "")
        {
            using (CLogTrace.FwFunctionEntry(Activity.HttpGet, this))
            {
                CLogTrace.Instance.FwTrace(Activity.HttpGet, "Get request to:{0}", uriRequest);

                _Interface = interfaceHttpGet;
                _ClientReference = clientReference;
                _UriRequest = uriRequest;
                _ContentType = contentType;
                _UseClientCertificate = useClientCertificate;
                _Redirects = 0;
                threadpool.StartThread("Http Get request", () => StartInternalThread());
            }
        }

        /// <summary>
        /// Only clears the callback; the worker thread keeps running to its end, but every
        /// notification checks _Interface under the lock and is skipped once it sees null.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.HttpGet, this))
            {
                _Interface = null;
            }
        }

        private void StartInternalThread()
        {
            HttpWebRequest request;
            HttpWebResponse response = null;
            byte[] responseContent = null;

            try
            {
                // Create throws for a malformed URL or a scheme with no registered handler; that
                // is reported as a failure and the thread ends.
                request = (HttpWebRequest)WebRequest.Create(_UriRequest);
            }
            catch (Exception e)
            {
                lock (synchronization)
                {
                    if (_Interface != null)
                    {
                        using (CLogTrace.FwFunctionEntry(Activity.HttpGet, this))
                        {
                            CLogTrace.Instance.FwTrace(Activity.HttpGet, "Get returned error:{0}", e.Message);
                            _Interface.IHttpGet_Fail(this, _ClientReference, e.Message);
                        }
                    }
                }

                return;
            }

            if (!String.IsNullOrEmpty(_UseClientCertificate))
            {
                X509Certificate2 certificate = null;
                lock (synchronization)
                {
                    // The certificate lookup runs under the shared lock; when nothing is found the
                    // thread ends whether or not a callback is still set.
                    certificate = CertificateStore.FindByName(_UseClientCertificate);
                    if (certificate == null)
                    {
                        if (_Interface != null)
                        {
                            String sFail = String.Format("Post returned error:could not find specified client certificate:{0} in the certificate store(s) on this machine", _UseClientCertificate);
                            CLogTrace.Instance.FwTrace(Activity.HttpGet, sFail);
                            _Interface.IHttpGet_Fail(this, _ClientReference, sFail);
                        }

                        return;
                    }
                }
                request.ClientCertificates.Add(certificate);
            }

            request.Method = "GET";
            request.ContentType = _ContentType;

            try
            {
                // Turns the asynchronous call into a blocking one: the completion callback only
                // sets the event, and this worker thread waits on it before calling
                // EndGetResponse.
                ManualResetEvent WaitHandle = new ManualResetEvent(false);

                var asyncResult = request.BeginGetResponse(ar =>
                {
                    WaitHandle.Set();
                }, this);

                WaitHandle.WaitOne();
                WaitHandle.Dispose();
                WaitHandle = null;
                // EndGetResponse throws a WebException for error status codes, which goes to the
                // catch below.
                response = (HttpWebResponse)request.EndGetResponse(asyncResult);

                // Only 200 and 302 have cases; any other status that does not throw leaves
                // responseContent null and reaches the success callback with that null body.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        {
                            Boolean bReadHandled = false;
                            if (response.Headers.Count > 0)
                            {
                                // Note: we use the raw way of finding header value here, but could also relay on .NET's framework handling of it
                                // by using httpResponse.TransferEncoding instead. But this would cause us to relay on framework specific behaviour, an exported interface
                                // which is not platform independent that way.
                                var transferEncoding = response.Headers["transfer-encoding"];
                                // The comparison is ordinal and exact, so "Chunked" or a list such
                                // as "gzip, chunked" takes the raw path; without a Content-Length
                                // that path also reads to the end.
                                if (!String.IsNullOrEmpty(transferEncoding) && String.CompareOrdinal(transferEncoding, "chunked") == 0)
                                {
                                    bReadHandled = true;
                                    using (var response_stream = response.GetResponseStream())
                                    {
                                        HandleChunked(response_stream, out responseContent);
                                    }
                                }
                            }

                            // Raw path. The buffer is sized from ContentLength when it is known.
                            if (!bReadHandled)
                            {
                                using (var response_stream = response.GetResponseStream())
                                {
                                    HandleRaw(response_stream, response.ContentLength, out  responseContent);
                                }
                            }
                        }
                        break;

                    case HttpStatusCode.Redirect:
                        {
                            // Allows five redirects per Start: _Redirects goes from 0 to 5 over
                            // five hops, and a sixth 302 fails with "Maximum redirects reached".
                            if (_Redirects < 5)
                            {
                                _Redirects++;
                                if (response.Headers.Count > 0)
                                {
                                    // Note: we use the raw way of finding header value here, but could also rely on .NET's framework handling of it
                                    // by using httpResponse.Location instead. But this would cause us to rely on framework specific behaviour, an exported interface
                                    // which is not platform independent that way.
                                    var locationHeader = response.Headers["location"];
                                    if (!String.IsNullOrEmpty(locationHeader))
                                    {
                                        _UriRequest = locationHeader;
                                        // The redirect is followed by recursion on this same
                                        // thread with the new URL; the return keeps this frame
                                        // from also running the success path.
                                        StartInternalThread();
                                        return;
                                    }
                                }

                                lock (synchronization)
                                {
                                    if (_Interface != null)
                                    {
                                        using (CLogTrace.FwFunctionEntry(Activity.HttpGet, this))
                                        {
                                            _Interface.IHttpGet_Fail(this, _ClientReference, "Missing location header for redirect");
                                        }
                                    }
                                }
                                return;
                            }
                            else
                            {
                                lock (synchronization)
                                {
                                    if (_Interface != null)
                                    {
                                        using (CLogTrace.FwFunctionEntry(Activity.HttpGet, this))
                                        {
                                            _Interface.IHttpGet_Fail(this, _ClientReference, "Maximum redirects reached");
                                        }
                                    }
                                }
                                return;
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                // Catches everything thrown in the block, including the WebException for error
                // statuses and anything thrown by the fail callbacks above, which is then reported
                // again as a failure.
                lock (synchronization)
                {
                    if (_Interface != null)
                    {
                        using (CLogTrace.FwFunctionEntry(Activity.HttpGet, this))
                        {
                            CLogTrace.Instance.FwTrace(Activity.HttpGet, "Get returned error:{0}", ex.Message);
                            _Interface.IHttpGet_Fail(this, _ClientReference, ex.Message);
                        }
                    }
                }

                if (response != null)
                {
                    response.Close();
                    response.Dispose();
                }
                // An error status comes as a WebException that holds the response.
                (ex as WebException)?.Response?.Close();

                return;
            }
            finally
            {
            }


            // The response is closed only after the callback returns, so the headers passed to it
            // are still readable during the call.
            lock (synchronization)
            {
                if (_Interface != null)
                {
                    using (CLogTrace.FwFunctionEntry(Activity.HttpGet, this))
                    {
                        CLogTrace.Instance.FwTrace(Activity.HttpGet, "Get returned success");

                        _Interface.IHttpGet_Success(this, _ClientReference, responseContent, response.Headers);
                    }
                }
            }
            // Free resources
            response.Close();
            response.Dispose();
        }

        /// <summary>
        /// Fills a buffer of exactly contentLength bytes, reading until the stream returns 0. An
        /// unknown length reads the stream to its end instead.
        /// </summary>
        private void HandleRaw(System.IO.Stream responseStream, Int64 contentLength, out byte[] responseContent)
        {
            // A negative length means the server sent no Content-Length (-1), so the body is read
            // to its end instead.
            if (contentLength < 0)
            {
                HandleChunked(responseStream, out responseContent);
                return;
            }

            responseContent = new byte[contentLength];

            int readBytes = 0;
            int temp;
            // The loop ends when Read returns 0, which also happens once the buffer is full and
            // the remaining count is 0. For contentLength 10 read as 6 and then 4 bytes, a third
            // read with count 0 ends it; a stream that ends early leaves zeros at the tail.
            do
            {
                temp = responseStream.Read(responseContent, readBytes, (int)(responseContent.Length - readBytes));
                readBytes += temp;
            }
            while (temp != 0);
        }

        /// <summary>
        /// Copies the stream one byte at a time into memory until ReadByte returns -1, so no length
        /// is needed.
        /// </summary>
        private void HandleChunked(System.IO.Stream responseStream, out byte[] responseContent)
        {
            using (var memoryStream = new System.IO.MemoryStream())
            {
                int val;
                while (!((val = responseStream.ReadByte()) == -1))
                {
                    memoryStream.WriteByte((byte)val);
                }

                responseContent = memoryStream.ToArray();

                memoryStream.Close();
            }
        }

        /// <summary>
        /// Per-request state written by Start and read by the worker thread; Cancel writes only
        /// _Interface.
        /// </summary>
        private IHttpGet _Interface;
        private object _ClientReference;
        private String _UriRequest;
        private String _ContentType;
        private String _UseClientCertificate;
        private int _Redirects;
    }
}
