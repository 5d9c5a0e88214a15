/*
 * Wraps one asynchronous HTTP exchange as a two-event cycle. SendRequest builds the request from
 * the content type, method and optional headers, then asks for the request stream. When the stream
 * arrives, RequestStreamReady lets a subscriber fill the Body of an empty args object, and that
 * text is written as the request body. The response is then awaited, and its whole text is passed
 * to ResponseReceived. Both events are raised from the asynchronous callbacks, not from the caller
 * of SendRequest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Silverlight.FileUpload
{
    public class HttpResponseArgs : EventArgs
    {
        public String Body { get; set; }

        public HttpResponseArgs(){}
        
        public HttpResponseArgs(String body)
        {
            Body = body;
        }
    }

    public class HttpRequestResponse
    {
        public String ContentType { get; set; }
        public String Method { get; set; }
        private Uri url;
        public Dictionary<String, String> Headers { get; set; }
        public event EventHandler<HttpResponseArgs> RequestStreamReady;
        public event EventHandler<HttpResponseArgs> ResponseReceived;

        public HttpRequestResponse(String url)
        {
            this.url = new Uri(url);
            // These defaults apply unless the caller sets ContentType or Method before
            // SendRequest.
            ContentType = "text/HTML";
            Method = "POST";
        }

        public void SendRequest()
        {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            request.ContentType = ContentType;
            request.Method = Method;
            if (Headers != null)
            {
                foreach (KeyValuePair<String, String> kvp in Headers)
                {
                    request.Headers[kvp.Key] = kvp.Value;
                }
            }

            request.BeginGetRequestStream(new AsyncCallback(RequestStream), request);
        }

        private void RequestStream(IAsyncResult result)
        {
            HttpWebRequest req = (HttpWebRequest) result.AsyncState;
            var args = new HttpResponseArgs();
            // Subscribers set Body on this args object; with no subscriber, Body stays null and
            // nothing is written.
            if (RequestStreamReady != null) { RequestStreamReady(this, args); }
            StreamWriter writer = new StreamWriter(req.EndGetRequestStream(result));
            writer.Write(args.Body);
            // Closing the writer closes the request stream, which has to end before the response
            // is requested.
            writer.Close();
            req.BeginGetResponse(new AsyncCallback(ResponseProceed), req);
        }

        private void ResponseProceed(IAsyncResult result)
        {
            HttpWebRequest req = (HttpWebRequest) result.AsyncState;
            HttpWebResponse response = (HttpWebResponse) req.EndGetResponse(result);
            StreamReader reader = new StreamReader(response.GetResponseStream());
            String line = reader.ReadToEnd();
            if(ResponseReceived != null) { ResponseReceived(this, new HttpResponseArgs(line)); }
        }
    }
}
