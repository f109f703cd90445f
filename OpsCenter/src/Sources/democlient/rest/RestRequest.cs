using System.Net.Http;

namespace OpsCenter.Sources.democlient.rest
{
    public class RestRequest
    {
        public string Url;
        public HttpMethod Method = HttpMethod.Get;
        public string Accept;
    }

    public class HttpHeader
    {
        public string Name;
        public string Value;

        public HttpHeader (string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    public abstract class AbstractApiBase
    {
        /// <summary>
        /// A request that ApiClient.Execute sends with the signed-in client's token.
        /// </summary>
        public static RestRequestBuilder oauthRequestTo (string url)
        {
            return new RestRequestBuilder(url);
        }
    }

    public class RestRequestBuilder
    {
        private readonly RestRequest request;

        public RestRequestBuilder (string url)
        {
            request = new RestRequest { Url = url };
        }

        public RestRequestBuilder Method (string method)
        {
            request.Method = new HttpMethod(method);
            return this;
        }

        /// <summary>
        /// RestRequest carries the Accept header alone.
        /// </summary>
        public RestRequestBuilder addHeader (HttpHeader header)
        {
            if(header.Name == "Accept")
                request.Accept = header.Value;
            return this;
        }

        public RestRequest build ()
        {
            return request;
        }
    }
}
