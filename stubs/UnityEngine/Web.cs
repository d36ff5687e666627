/*
 * Stand-in for the Unity API: WWW (a real HTTP request, POST when given a body, yielded on
 * until it ends), JsonUtility (public fields by name, through System.Text.Json) and
 * ColorUtility (#RGB, #RRGGBB, #RRGGBBAA and the colour names Unity knows).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Task _task;
        private readonly int _frame = Time.frameCount;

        public string url { get; private set; }
        public string text { get; private set; } = "";
        public string error { get; private set; }
        public bool isDone { get { return _task.IsCompleted; } }
        // As in Unity, a yield on the request holds at least until the next frame. The player's frames
        // take no real time, so that frame waits the request out (at most the client's 10 s timeout).
        public override bool keepWaiting { get { if (Time.frameCount == _frame) return true; _task.Wait(); return false; } }

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            _task = Send(postData, headers);
        }

        private async Task Send(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                string contentType = null;
                if (headers != null && headers.TryGetValue("Content-Type", out contentType)) headers.Remove("Content-Type");
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                }
                if (headers != null) foreach (var h in headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                var response = await _client.SendAsync(request).ConfigureAwait(false);
                text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public void Dispose() { }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Public properties are written and read here too, which Unity's JsonUtility skips, since
        /// it handles fields only.
        /// </summary>
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj)
        {
            return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), _options);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            return JsonSerializer.Deserialize<T>(json, _options);
        }
    }

    public static class ColorUtility
    {
        /// <summary>
        /// Only these eight names are known here, so any other name gives false; Unity's list is
        /// longer and takes names such as blue and grey.
        /// </summary>
        private static readonly Dictionary<string, Color> _names = new Dictionary<string, Color>
        {
            { "white", Color.white }, { "black", Color.black }, { "red", Color.red }, { "green", Color.green },
            { "yellow", Color.yellow }, { "cyan", Color.cyan }, { "magenta", Color.magenta }, { "clear", Color.clear },
        };

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.black;
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#') return _names.TryGetValue(htmlString.ToLowerInvariant(), out color);
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                string wide = "";
                foreach (char c in hex) wide += new string(c, 2);
                hex = wide;
            }
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, null, out uint v)) return false;
            if (hex.Length == 6) v = (v << 8) | 0xFF;
            color = new Color((v >> 24 & 0xFF) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }
}
