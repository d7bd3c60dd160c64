// Stand-in for UnityEngine.WWWForm and UnityEngine.Networking: each form is sent as a real HTTP POST
// (application/x-www-form-urlencoded), one request after another in the order they are sent.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        static Task last = Task.CompletedTask;
        string url;
        WWWForm form;
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Post(string uri, WWWForm postData) => new UnityWebRequest { url = uri, form = postData };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var request = last.ContinueWith(_ => Send()).Unwrap();
            last = request;
            downloadHandler.request = request;
            return new UnityWebRequestAsyncOperation { request = request };
        }

        async Task<string> Send()
        {
            try
            {
                var response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                // A failed request only leaves the body empty here. There is no result or error to
                // read, as UnityWebRequest offers.
                return "";
            }
        }

        /// <summary>
        /// Releases nothing here, while Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public class DownloadHandler
    {
        internal Task<string> request;

        // The body, or "" while the request runs or when it failed.
        public string text => request is { IsCompleted: true } ? request.Result : "";
    }

    public class UnityWebRequestAsyncOperation
    {
        internal Task request;
        public bool isDone => request.IsCompleted;
    }
}
