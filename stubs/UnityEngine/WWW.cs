// Stands in for the Unity engine's WWW and WWWForm: a real HTTP request, made at once, and file:// reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly byte[] bytes = new byte[0];

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("file://"))
                {
                    bytes = File.ReadAllBytes(new Uri(url).LocalPath);
                    return;
                }
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
                    request.Headers.Add(header.Key, header.Value);
                // The request finishes here, in the constructor, unlike Unity's WWW, which runs it
                // in the background and fills in its results later.
                HttpResponseMessage response = client.Send(request);
                bytes = response.Content.ReadAsByteArrayAsync().Result;
                if (!response.IsSuccessStatusCode)
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public string url { get; }
        /// <summary>Null on success, else what went wrong.</summary>
        public string error { get; }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        /// <summary>
        /// Only the size is read from the bytes here; Unity decodes the whole image.
        /// </summary>
        public Texture2D texture { get { return Texture2D.FromPng(bytes); } }
        public Texture2D textureNonReadable { get { return texture; } }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            texture.width = this.texture.width;
            texture.height = this.texture.height;
        }

        public void Dispose() { }
    }

    public class WWWForm
    {
        readonly List<string> fields = new List<string>();

        public void AddField(string fieldName, string value) { fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value)); }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        /// <summary>The fields, url-encoded.</summary>
        public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
    }
}
