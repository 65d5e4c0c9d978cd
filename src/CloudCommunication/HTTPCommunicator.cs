using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace CloudCommunication
{
    /// <summary>
    /// Posts data to a URL in the background and reports each answer through PostDone, raised from
    /// Update on the main thread, so handlers may touch the engine's objects.
    /// </summary>
    public class HTTPCommunicator : Singleton<HTTPCommunicator>
    {
        public class HttpComPostDoneEvent : EventArgs
        {
            public string identifier;
            public bool isError;
            public string error;
            public byte[] response;
        }

        private static readonly HttpClient _client = new HttpClient();
        private readonly ConcurrentQueue<HttpComPostDoneEvent> _done = new ConcurrentQueue<HttpComPostDoneEvent>();

        public event EventHandler PostDone;

        protected HTTPCommunicator()
        {
        }

        /// <summary>
        /// Starts the POST and returns at once; identifier comes back in PostDone to tell the
        /// answers apart.
        /// </summary>
        public void StartPost(byte[] data, string url, string identifier)
        {
            Task.Run(() => Post(data, url, identifier));
        }

        private async Task Post(byte[] data, string url, string identifier)
        {
            var result = new HttpComPostDoneEvent();
            result.identifier = identifier;
            try
            {
                using (HttpResponseMessage answer = await _client.PostAsync(url, new ByteArrayContent(data)))
                {
                    result.response = await answer.Content.ReadAsByteArrayAsync();
                    if (!answer.IsSuccessStatusCode)
                    {
                        result.isError = true;
                        result.error = (int)answer.StatusCode + " " + answer.ReasonPhrase;
                    }
                }
            }
            catch (Exception ex)
            {
                result.isError = true;
                result.error = ex.Message;
                result.response = new byte[0];
            }
            _done.Enqueue(result);
        }

        private void Update()
        {
            HttpComPostDoneEvent result;
            while (_done.TryDequeue(out result))
            {
                if (PostDone != null)
                    PostDone(this, result);
            }
        }
    }
}
