// Stand-in for Unity's WWW: a synchronous HTTP GET (5 s timeout) done in the constructor, so `yield return www` is deterministic.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        public WWW(string url)
        {
            this.url = url;
            try
            {
                using (HttpResponseMessage response = client.GetAsync(url).GetAwaiter().GetResult())
                {
                    text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e is TaskCanceledException ? "Request timeout" : e.Message;
            }
        }

        public string url { get; }
        public string text { get; } = "";
        public string error { get; }
        /// <summary>
        /// Always false, unlike Unity's WWW, which stays true while the download runs; here the
        /// request has already finished in the constructor.
        /// </summary>
        public override bool keepWaiting { get { return false; } }
    }
}
