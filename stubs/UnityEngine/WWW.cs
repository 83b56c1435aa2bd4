// Stand-in for the Unity engine: WWW and WWWForm doing real HTTP to the server stand-in at Engine.ServerUrl (nothing sent without it).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Starts a GET (or a form POST) in the background. A coroutine that yields it resumes when it
    /// is done; the frame waits for the answer, so results do not depend on real time.
    /// </summary>
    public class WWW
    {
        private static readonly HttpClient Client =
            new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Task _request;
        private volatile bool _done;
        private string _text = string.Empty;
        private string _error;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            string target = Redirect(url);
            if (target == null)
            {
                _error = "Unable to resolve host";
                _done = true;
                return;
            }
            _request = Task.Run(() => Send(target, form));
        }

        public string text
        {
            get
            {
                WaitUntilDone();
                return _text;
            }
        }

        /// <summary>Null on success, else what went wrong ("404 Not Found", "Unable to resolve host"...).</summary>
        public string error
        {
            get
            {
                WaitUntilDone();
                return _error;
            }
        }

        /// <summary>The same path and query on Engine.ServerUrl, or null when there is no server.</summary>
        private static string Redirect(string url)
        {
            if (string.IsNullOrEmpty(Engine.ServerUrl)) return null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) return null;
            string server = Engine.ServerUrl.Contains("://") ? Engine.ServerUrl : "http://" + Engine.ServerUrl;
            return server.TrimEnd('/') + uri.PathAndQuery;
        }

        private async Task Send(string target, WWWForm form)
        {
            try
            {
                using (HttpResponseMessage response = form == null
                           ? await Client.GetAsync(target)
                           : await Client.PostAsync(target, new FormUrlEncodedContent(form.fields)))
                {
                    string body = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode) _text = body;
                    else _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                _error = e is TaskCanceledException ? "Request timeout" : e.Message;
            }
            finally
            {
                _done = true;
            }
        }

        /// <summary>Blocks until the answer is in (at most the client's timeout).</summary>
        internal bool WaitUntilDone()
        {
            if (!_done) _request?.Wait(TimeSpan.FromSeconds(15));
            return _done;
        }
    }
}
