namespace OpsCenter.Sources.democlient.rest
{
    public class OAuthClient
    {
        public string Key;
        public string Secret;

        public OAuthClient (string key, string secret)
        {
            Key = key;
            Secret = secret;
        }
    }

    public class OAuthToken
    {
    }

    public class OAuthSignedRestClient
    {
    }
}
