using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace shared_base
{
    /// <summary>
    /// Links the progress dialog's cancel confirmation to one Download. It does nothing while no
    /// Download is set.
    /// </summary>
    public class DownloadCancelCallback : CancelCallback
    {
        public DownloadCancelCallback()
        {
        }

        public Download Download { get; set; }

        public void cancelRequested()
        {
            if (Download != null)
            {
                Download.cancel();
            }
        }

        public string cancelMessage()
        {
            return Strings.getString("download.cancel");
        }
    }

    /// <summary>
    /// Download class for making web requests and returning web response streams.
    /// </summary>
    /// <remarks>
    /// Some wisdom on async http requests from
    /// http://codereview.stackexchange.com/questions/17101/httpwebrequest-and-multi-threading
    /// </remarks>
    public class Download : IDisposable
    {
        private const int BUFFER_SIZE = 2048;

        private HttpWebRequest webRequest;
        private DownloadCallback callback;

        /// <summary>
        /// Target of response data, f.i. a FileStream
        /// </summary>
        private Stream outStream;

        /// <summary>
        /// Request stream.
        /// </summary>
        private Stream inStream;
     
        private string path = string.Empty;

        private bool post = false;
        private bool canceled;

        private bool showStatus;
        private int httpStatusCode;
        private string errorMessage;
        private byte[] postData;        
        private bool indeterminate;

        /// <summary>
        /// Starts at 1. A failure before any response leaves it there, and the read loop is only
        /// reached once it has been replaced by the real response length.
        /// </summary>
        private int responseContentLength = 1;

        private Dictionary<string, string> headers = null;

        public Download(DownloadCallback callback, Stream outStream)
        {
            this.outStream = outStream;
            this.callback = callback;

            headers = new Dictionary<string, string>();
            ExternalUrl = false;
        }

        public bool ExternalUrl { get; set; }

        private void completed()
        {
            AppModel.log("completed callback: " + showStatus + " " + httpStatusCode);
            if (showStatus)
            {
                ProgressDialog.hide(null);
            }
            if (callback != null)
            {
                callback.downloadComplete(errorMessage, httpStatusCode);
            }
        }
      
        public void Dispose()
        {
        }

        /// <summary>
        /// Has no effect before begin creates the request or after a first cancel. The status and
        /// message are set before Abort, so the callbacks' null checks keep this cancel message.
        /// </summary>
        public void cancel()
        {
            if (webRequest != null && !canceled)
            {
                canceled = true;
                httpStatusCode = 500;
                errorMessage = Strings.getString("download.cancelled");
                webRequest.Abort();
            }
        }

        /// <summary>
        /// Set a server path for the request we want to send, without
        /// the http/s protocol and the server the request gets delivered to.
        /// </summary>
        /// <param name="path"></param>
        public void setPath(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Set the download to GET or POST and optionally add POST data.
        /// </summary>
        /// <param name="value">POST or GET.</param>
        /// <param name="postData">Byte array holding the encoded content to send. Currently
        /// only used for POST, ignored 
        /// for GET and when null. </param>
        /// <remarks>
        /// The given byte array will only be used if the request is POST. 
        /// </remarks>
        public void setPost(bool value, byte[] postData = null)
        {
            post = value;
            this.postData = postData;

            if (this.postData != null)
            {
                AppModel.log("post data length :" + postData.Length);
            }                            
        }

        /// <summary>
        /// Adds optional headers for requests
        /// </summary>
        /// <returns>The header.</returns>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        public void setHeader(string key, string value)
        {
            headers[key] = value;
        }

        /// <summary>
        /// Start the request either with or without a progress percentage
        /// count up prompt.
        /// </summary>
        public void begin(bool showStatus = false, bool indeterminate = true)
        {
            this.showStatus = showStatus;
            this.indeterminate = indeterminate;          
            if (showStatus)
            {
                DownloadCancelCallback cancelCallback = new DownloadCancelCallback();
                cancelCallback.Download = this;

                // The dialog is shown before the request is created, so an exception from
                // CreateHttp leaves the dialog open.
                ProgressDialog.show(Strings.getString("download.begin"), indeterminate, cancelCallback);                                           
            }         

            webRequest = HttpWebRequest.CreateHttp(ExternalUrl ? new Uri(path) : AppModel.CurrentApp.getServerUri(path) );            
           
            if (post)
            {
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";                
                
                if (postData != null)
                {
                    // ContentLength is set only when data exists; a POST without data sends no
                    // body.
                    webRequest.ContentLength = postData.Length;
                }
            }

            foreach (var pair in headers)
            {
                webRequest.Headers.Add(pair.Key, pair.Value);
            }

            if (post)
            {
                // POST first obtains the request stream to write the body, then asks for the
                // response from RequestCallback.
                webRequest.BeginGetRequestStream(RequestCallback, this);
            }
            else
            {
                webRequest.BeginGetResponse(RespCallback, this);
            }
        }
           
        static void RequestCallback(IAsyncResult ar)
        {
            // Runs on a worker thread. The instance comes from the async state, since the method
            // is static.
            var myself = (Download)ar.AsyncState;
                                        
            try
            {
               if (myself.postData != null)
               {
                    using (var stream = myself.webRequest.EndGetRequestStream(ar))
                     {
                        stream.Write(myself.postData, 0, myself.postData.Length);
                        stream.Close();
                     }
                }
                else
                {
                    // The request stream that BeginGetRequestStream opened is closed even without
                    // a body, so the request can go out.
                    myself.webRequest.EndGetRequestStream(ar).Close();
                }
                
                myself.webRequest.BeginGetResponse(RespCallback, myself);
                return;
            }
            catch (Exception e)
            {
                AppModel.log("RequestCallback exception");
                if (myself.errorMessage == null)
                {
                    myself.errorMessage = Strings.getString("download.failed") + " " + e.Message;                    
                }

                // Failures also end in completed on the UI thread, which hides the dialog and
                // reports the error.
                State.getState().Gui.runOnUiThread(myself.completed);               
            }            
        }
       
        static void RespCallback(IAsyncResult ar)
        {
            Download myself = (Download)ar.AsyncState;

            try
            {                              
                var resp = (HttpWebResponse)myself.webRequest.EndGetResponse(ar);

                myself.httpStatusCode = (int)resp.StatusCode;
                // ContentLength is -1 when unknown, for example with gzip encoding. The progress
                // and completeness checks both skip non-positive limits.
                myself.responseContentLength = (int)resp.ContentLength;

                // A non-200 status without an earlier message only records the error and closes the
                // response; the body is not read.
                if (myself.httpStatusCode != 200 && myself.errorMessage == null)
                {
                    myself.errorMessage = Strings.getString("download.failed") + " " + resp.StatusCode.ToString();
                    resp.Close();
                }
                else
                {
                    myself.inStream = resp.GetResponseStream();
                    using (myself.inStream)
                    {
                        byte[] buffer = new byte[BUFFER_SIZE];
                        int bytesRead;
                        int limitToReadTo = myself.responseContentLength;
                        int totalRead = 0;

                        while ((bytesRead = myself.inStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            myself.outStream.Write(buffer, 0, bytesRead);
                            // now that we use content encoding gzip, we won't get the full non-gzipped length from the
                            // web response except if the response does not use encoding gzip.

                            totalRead += bytesRead;

                            // Percent is bytes read against the header length: 512 of 2048 bytes
                            // gives 25.
                            if (myself.showStatus && !myself.indeterminate && limitToReadTo > 0 && totalRead > 0)
                            {
                                float p = totalRead;
                                p /= limitToReadTo;
                                p *= 100f;

                                ProgressDialog.setProgress((int)p);
                            }                      
                        }

                        // Receiving fewer bytes than announced is reported as status 501 with a
                        // message, even though the request itself succeeded.
                        if (totalRead < limitToReadTo)
                        {
                            // artificially set an error
                            myself.httpStatusCode = 501;
                            myself.errorMessage = "Download incomplete";
                        }
                    }
                }
            }
            catch (WebException e)
            {
                using (HttpWebResponse response = (HttpWebResponse)e.Response)
                {
                    // Keeps a status set earlier, such as 500 from cancel, rather than the one
                    // from the failed response.
                    if (response != null && myself.httpStatusCode == 0)
                    {
                        myself.httpStatusCode = (int)response.StatusCode;
                    }                    
                }
                if (myself.errorMessage == null)
                {
                    myself.errorMessage = Strings.getString("download.failed") + " " + e.Message;
                }               
            }
            catch (Exception e)
            {
                if (myself.errorMessage == null)
                {
                    myself.errorMessage = Strings.getString("download.failed") + " " + e.Message;
                }               
            }

            // Every path that gets a response ends here, so completed runs once per request on the
            // UI thread.
            State.getState().Gui.runOnUiThread(myself.completed);
        }
    }
}
