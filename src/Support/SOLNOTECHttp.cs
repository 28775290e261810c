/*
 * A small synchronous HTTP client bound to one base address. getString sends a GET, retries while
 * no answer comes back, and leaves the outcome of the last call in Answered, Succeeded, Status and
 * NoAnswerReason. The outcome is kept per client, so a client shared by two threads reports the
 * call that finished last.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace SOLNOTEC.Support
{
    public class SOLNOTECHttp : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// True when a status came back on the last call, whatever it was.
        /// </summary>
        public bool Answered { get; private set; }
        /// <summary>
        /// True when the last call got a 2xx status.
        /// </summary>
        public bool Succeeded { get; private set; }
        /// <summary>
        /// The last status, 0 when no answer came.
        /// </summary>
        public int Status { get; private set; }
        /// <summary>
        /// Why the last call got no answer, empty when it got one.
        /// </summary>
        public string NoAnswerReason { get; private set; } = string.Empty;
        /// <summary>
        /// With secure, only https base addresses are linked.
        /// </summary>
        private readonly bool secure;
        /// <summary>
        /// Without keepAlive every request asks the server to close the connection.
        /// </summary>
        private readonly bool keepAlive;
        private HttpClient client;

        public SOLNOTECHttp(bool secure, bool keepAlive)
        {
            this.secure = secure;
            this.keepAlive = keepAlive;
        }

        public void Link(string baseUrl, int timeoutSeconds, string contentType)
        {
            onConsole?.Invoke($"SOLNOTECHttp.Link({baseUrl},{timeoutSeconds})");
            try
            {
                client?.Dispose();
                client = null;
                Uri root = new Uri(baseUrl);
                if (secure && root.Scheme != Uri.UriSchemeHttps) throw new ArgumentException("not an https address: " + baseUrl);
                HttpClient c = new HttpClient { BaseAddress = root, Timeout = TimeSpan.FromSeconds(timeoutSeconds) };
                if (!string.IsNullOrEmpty(contentType)) c.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(contentType));
                if (!keepAlive) c.DefaultRequestHeaders.ConnectionClose = true;
                client = c;
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHttp.Link()", e);
            }
        }

        /// <summary>
        /// GETs path on the base host and returns the body, or an empty string when none came. A
        /// path starting with "/" is taken as is (a "//" inside stays), any other path is relative
        /// to the root of the base address. Up to attempts tries are made while no answer comes;
        /// any status, even an error, is an answer and ends the tries.
        /// </summary>
        public string getString(string path, int attempts)
        {
            onConsole?.Invoke("SOLNOTECHttp.getString() " + path);
            bool answered = false;
            bool succeeded = false;
            int status = 0;
            string reason = string.Empty;
            string body = string.Empty;
            HttpClient c = client;
            if (c == null)
            {
                reason = "not linked";
            }
            else
            {
                string p = path ?? string.Empty;
                Uri url = new Uri(c.BaseAddress.GetLeftPart(UriPartial.Authority) + (p.StartsWith("/") ? p : "/" + p));
                for (int n = 0; n < Math.Max(1, attempts) && !answered; n++)
                {
                    try
                    {
                        using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
                        using (HttpResponseMessage response = c.Send(request))
                        {
                            answered = true;
                            status = (int)response.StatusCode;
                            succeeded = response.IsSuccessStatusCode;
                            reason = string.Empty;
                            // Send has already buffered the content, so this completes at once.
                            body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        }
                    }
                    catch (Exception e)
                    {
                        // An answer whose body broke off still counts as answered.
                        if (!answered) reason = e.Message;
                        onConsole?.Invoke($"SOLNOTECHttp.getString() try {n + 1}: {e.Message}");
                    }
                }
            }
            Answered = answered;
            Succeeded = succeeded;
            Status = status;
            NoAnswerReason = reason;
            return body ?? string.Empty;
        }

        public void Dispose()
        {
            client?.Dispose();
            client = null;
        }
    }
}
