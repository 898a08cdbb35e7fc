// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm, real HTTP through HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<(string name, byte[] data, string file, string mime)> files = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            files.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        }

        internal HttpContent Content()
        {
            if (files.Count == 0) return new FormUrlEncodedContent(fields);
            var multi = new MultipartFormDataContent();
            foreach (var f in fields) multi.Add(new StringContent(f.Value, Encoding.UTF8), f.Key);
            foreach (var f in files)
            {
                var part = new ByteArrayContent(f.data);
                part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mime);
                multi.Add(part, f.name, f.file);
            }
            return multi;
        }
    }

    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        public static string Redirect = Environment.GetEnvironmentVariable("TOPOPT_REDIRECT");
        readonly Task<(byte[] body, string error)> task;
        public readonly string url;

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            task = Fetch(Target(url), form);
        }

        static string Target(string url)
        {
            if (string.IsNullOrEmpty(Redirect)) return url;
            return Redirect.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        static async Task<(byte[], string)> Fetch(string url, WWWForm form)
        {
            try
            {
                using (var response = form == null ? await client.GetAsync(url) : await client.PostAsync(url, form.Content()))
                {
                    var body = await response.Content.ReadAsByteArrayAsync();
                    return (body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
                }
            }
            catch (Exception e) { return (new byte[0], e.Message); }
        }

        public bool isDone { get { return task.IsCompleted; } }
        public byte[] bytes { get { return task.Result.body; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public string error { get { return task.Result.error; } }
    }
}
