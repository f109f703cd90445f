using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using OpsCenter.Sources.generated.v3;

namespace OpsCenter.Sources.democlient.rest
{
    /// <summary>
    /// Sends every request through Program._client, which carries the credentials' access token.
    /// The synchronous calls wait on a pool thread, so they may be made from the UI thread.
    /// </summary>
    public class ApiClient
    {
        private const int esperaSHP = 1000;

        [DataContract]
        private class Pagina<T> : Resource
        {
            [DataMember] public List<T> values;
        }

        public ApiClient (ApiCredentials credentials)
        {
            Program._client.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(credentials.AccessToken)
                ? null : new AuthenticationHeaderValue("Bearer", credentials.AccessToken);
        }

        /// <summary>
        /// Follows the nextPage links until there are none; null when a page does not answer 200.
        /// </summary>
        public List<T> GetAllUsingPagination<T> (string uri)
        {
            List<T> todos = new List<T>();
            while(uri != null)
            {
                HttpResponseMessage response = Execute(new RestRequest { Url = uri, Method = HttpMethod.Get });
                if(response.StatusCode != HttpStatusCode.OK)
                    return null;
                Pagina<T> pagina = Program._serializer.Deserialize<Pagina<T>>(
                    response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                todos.AddRange(pagina.values);
                uri = pagina.links.SingleOrDefault(link => link.rel == LinkRel.nextPage.ToString())?.uri;
            }
            return todos;
        }

        public static string MontaURL (string url, Dictionary<string, string> query)
        {
            return url + "?" + string.Join("&", query.Select(q => q.Key + "=" + Uri.EscapeDataString(q.Value)));
        }

        /// <summary>
        /// Posts the form url-encoded; the answer's text, or null when the call fails.
        /// </summary>
        public async Task<string> POST (string url, Dictionary<string, string> form)
        {
            try
            {
                HttpResponseMessage response = await Program._client.PostAsync(url, new FormUrlEncodedContent(form)).ConfigureAwait(false);
                if(!response.IsSuccessStatusCode)
                    return null;
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch(HttpRequestException)
            {
                return null;
            }
        }

        /// <summary>
        /// Asks again while the answer is 202 (the file is still being made), up to tries times,
        /// and returns the last answer; a redirect is followed to the file.
        /// </summary>
        public HttpResponseMessage ExecuteWithRetrySHP (RestRequest request, int tries)
        {
            HttpResponseMessage response = null;
            for(int i = 0; i < tries; i++)
            {
                if(i > 0)
                {
                    response.Dispose();
                    Thread.Sleep(esperaSHP);
                }
                response = Execute(request);
                if(response.StatusCode != HttpStatusCode.Accepted)
                    break;
            }
            return response;
        }

        /// <summary>
        /// The answer is returned once its headers arrive; redirects are followed.
        /// </summary>
        public HttpResponseMessage Execute (RestRequest request)
        {
            var message = new HttpRequestMessage(request.Method, request.Url);
            if(request.Accept != null)
                message.Headers.Accept.ParseAdd(request.Accept);
            return Send(message);
        }

        /// <summary>
        /// Waits on a pool thread for the answer's headers, so that no caller's context deadlocks.
        /// </summary>
        private static HttpResponseMessage Send (HttpRequestMessage message)
        {
            return Task.Run(() => Program._client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// POSTs the file's name to the upload link, then PUTs the bytes to the address that the
        /// 201 answer gives in Location; the status of the last call.
        /// </summary>
        public HttpStatusCode Upload (string uploadUri, string fileName, byte[] bytes)
        {
            var post = new HttpRequestMessage(HttpMethod.Post, uploadUri)
            {
                Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { name = fileName }), System.Text.Encoding.UTF8, "application/json")
            };
            HttpResponseMessage response = Send(post);
            if(response.StatusCode != HttpStatusCode.Created)
                return response.StatusCode;
            var put = new HttpRequestMessage(HttpMethod.Put, response.Headers.Location) { Content = new ByteArrayContent(bytes) };
            put.Content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
            return Send(put).StatusCode;
        }
    }
}
