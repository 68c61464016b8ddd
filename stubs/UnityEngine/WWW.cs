// Stand-in for UnityEngine.WWW and WWWForm: a real HTTP request (GET, or POST of a multipart form)
// made with System.Net.Http in the background, or a file:// read; polled through isDone (a coroutine may
// yield it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, object>> fields = new List<KeyValuePair<string, object>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, object>(fieldName, value)); }

        public void AddBinaryData(string fieldName, byte[] contents) { fields.Add(new KeyValuePair<string, object>(fieldName, contents)); }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly Task task;
        byte[] result;
        string failure;
        Dictionary<string, string> headers = new Dictionary<string, string>();

        public WWW(string url) : this(url, (WWWForm)null) {}

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            task = Task.Run(() => Fetch(form));
        }

        public string url { get; private set; }

        public bool isDone { get { return task.IsCompleted; } }

        public string error { get { return isDone ? failure : null; } }

        public byte[] bytes { get { return isDone ? result ?? new byte[0] : new byte[0]; } }

        public string text { get { return isDone && result != null ? System.Text.Encoding.UTF8.GetString(result) : ""; } }

        /// <summary>The downloaded image (its size read from the PNG/JPEG header); nothing is decoded.</summary>
        public Texture2D texture { get { return Texture2D.FromBytes(bytes); } }

        public Dictionary<string, string> responseHeaders { get { return isDone ? headers : new Dictionary<string, string>(); } }

        /// <summary>
        /// Does nothing in this stub, so the request runs to its end; Unity's Dispose aborts the
        /// download.
        /// </summary>
        public void Dispose() {}

        async Task Fetch(WWWForm form)
        {
            try {
                if (url.StartsWith("file://")) {
                    result = File.ReadAllBytes(new Uri(url).LocalPath);
                    return;
                }
                HttpResponseMessage response;
                if (form == null) {
                    response = await client.GetAsync(url);
                } else {
                    // Every form is sent as multipart/form-data here; Unity sends a form with no
                    // binary data as application/x-www-form-urlencoded.
                    var content = new MultipartFormDataContent();
                    foreach (var field in form.fields) {
                        if (field.Value is byte[]) content.Add(new ByteArrayContent((byte[])field.Value), field.Key, field.Key);
                        else content.Add(new StringContent((string)field.Value ?? ""), field.Key);
                    }
                    response = await client.PostAsync(url, content);
                }
                var found = new Dictionary<string, string>();
                found["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                foreach (var h in response.Headers) found[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                foreach (var h in response.Content.Headers) found[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                headers = found;
                result = await response.Content.ReadAsByteArrayAsync();
                if ((int)response.StatusCode >= 400) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
            } catch (Exception e) {
                failure = e.Message;
            }
        }
    }
}
