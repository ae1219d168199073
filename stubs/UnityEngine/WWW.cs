// Stand-in for UnityEngine.WWW: a real HTTP request through one shared HttpClient, finishing in the background.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient sClient = new HttpClient(new HttpClientHandler { UseCookies = false });

        readonly CancellationTokenSource mCancel = new CancellationTokenSource();
        volatile bool mDone;
        byte[] mBytes = new byte[0];
        string mError;
        Dictionary<string, string> mHeaders = new Dictionary<string, string>();

        /// <summary>POSTs postData with the headers when there is a body, else GETs; the headers are read now.</summary>
        public WWW(string url, byte[] postData, Hashtable headers)
        {
            var headerList = new List<KeyValuePair<string, string>>();
            if (headers != null)
            {
                foreach (DictionaryEntry entry in headers)
                {
                    headerList.Add(new KeyValuePair<string, string>(entry.Key.ToString(), entry.Value == null ? "" : entry.Value.ToString()));
                }
            }
            Task.Run(() => Send(url, postData, headerList));
        }

        WWW(string error)
        {
            mError = error;
            mDone = true;
        }

        async Task Send(string url, byte[] postData, List<KeyValuePair<string, string>> headers)
        {
            try
            {
                using (var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url))
                {
                    // Content-Type belongs to the content; the other headers go on the request.
                    string contentType = "application/x-www-form-urlencoded";
                    foreach (var header in headers)
                    {
                        if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = header.Value;
                        else if (!string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    using (var response = await sClient.SendAsync(request, mCancel.Token).ConfigureAwait(false))
                    {
                        mBytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        var received = new Dictionary<string, string>();
                        foreach (var header in response.Headers.Concat(response.Content.Headers))
                        {
                            received[header.Key.ToUpperInvariant()] = string.Join(",", header.Value);
                        }
                        mHeaders = received;
                        if (!response.IsSuccessStatusCode) mError = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                mError = e.GetBaseException().Message;
                if (string.IsNullOrEmpty(mError)) mError = e.GetType().Name;
            }
            finally
            {
                mDone = true;
            }
        }

        /// <summary>No asset bundles exist here: the download finishes at once with an error.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW("No asset bundle can be loaded (stand-in)");
        }

        public bool isDone { get { return mDone; } }
        /// <summary>
        /// Jumps straight from 0 to 1 when the request ends in this stub, unlike Unity, which
        /// reports fractional download progress while the request runs.
        /// </summary>
        public float progress { get { return mDone ? 1f : 0f; } }

        /// <summary>Null while running and on success; the transport failure or HTTP status otherwise.</summary>
        public string error { get { return mDone ? mError : null; } }

        public byte[] bytes { get { return mDone ? mBytes : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        /// <summary>Header names in upper case; repeated headers (Set-Cookie) joined with ",".</summary>
        public Dictionary<string, string> responseHeaders { get { return mDone ? mHeaders : new Dictionary<string, string>(); } }

        /// <summary>
        /// Always null in this stub, unlike Unity, where a finished download of an asset bundle
        /// yields the loaded bundle here.
        /// </summary>
        public AssetBundle assetBundle { get { return null; } }

        public void Dispose()
        {
            if (!mDone) mCancel.Cancel();
        }
    }
}
