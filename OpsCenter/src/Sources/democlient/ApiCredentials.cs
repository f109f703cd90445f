/*
 * Gets an OAuth access token for the API client and keeps it in the current user's registry
 * between runs. AutenticaAsync reads stored values with Credencial_Ler, then refreshes them if
 * they have expired, or reuses them as they are. If nothing is stored, it opens the authorization
 * page in a browser, takes the code typed into a CODIGO dialog and exchanges it through
 * TokenGenerate. A token that arrives is written back with Credencial_Salvar and cached in the
 * static _apiCredentials. AutenticaAsync must run first, because it sets the shared apiClient that
 * both token requests post through.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using OpsCenter.Sources.democlient.rest;
using System.Threading.Tasks;
using OpsCenter.Sources.generated.v3;
using System.Globalization;
using Microsoft.Win32;
using System.Net.Http.Headers;


namespace OpsCenter.Sources.democlient
{
    public class ApiCredentials
    {
        public static OAuthClient CLIENT = new OAuthClient(Program._clientKey, Program._clientSecret);
        internal static Serializer serializer = new Serializer();
        public static OAuthToken TOKEN = null;
        /// <summary>
        /// Holds the current credentials; TokenRefresh reads its RefreshToken, and
        /// Credencial_Limpar replaces it with an empty instance.
        /// </summary>
        internal static ApiCredentials _apiCredentials = new ApiCredentials();
        /// <summary>
        /// Assigned only at the start of AutenticaAsync, so TokenGenerate and TokenRefresh depend
        /// on that call having happened.
        /// </summary>
        private static ApiClient apiClient;
        internal static string verificationCode;

        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public System.DateTime ExpireToken { get; set; }

        public ApiCredentials()
        {
            this.ClientId = string.Empty;
            this.ClientSecret = string.Empty;
            this.AccessToken = string.Empty;
            this.RefreshToken = string.Empty;
            this.ExpireToken = new System.DateTime();
        }

        public static async Task<ApiCredentials> AutenticaAsync()
        {
            apiClient = Program._apiClient;
            Token token = new Token();
            // Recupera chaves do client
            string clientId = Program._clientKey;
            string clientSecret = Program._clientSecret;

            // Verifica se existe  no Registro
            ApiCredentials _apiCredentials = Credencial_Ler();
            if (_apiCredentials != null)
            {
                _apiCredentials.ClientId = clientId;
                _apiCredentials.ClientSecret = clientSecret;
                // The cache is updated before refreshing because TokenRefresh copies its refresh
                // token from this static.
                ApiCredentials._apiCredentials = _apiCredentials;

                // Both sides use local time, matching how Credencial_Salvar writes the expiry. A
                // missing or unreadable expiry reads as DateTime.MinValue, which forces a refresh.
                if (_apiCredentials.ExpireToken < DateTime.Now)
                {
                    //Realiza o Refresh via HTTP primeiro para conferência
                    token = await TokenRefresh(_apiCredentials.RefreshToken);

                }
                else
                {
                    token.AccessToken = _apiCredentials.AccessToken;
                    token.RefreshToken = _apiCredentials.RefreshToken;
                    token.TokenType = "Bearer";
                    token.Scope = "org2 eq2 ag3 files offline_access";
                    TimeSpan diffExpire = _apiCredentials.ExpireToken - DateTime.Now;
                    // Convert.ToInt32 rounds to the nearest second before one is taken off. For
                    // example, 3600.4 seconds left becomes 3600, then 3599. Saving again therefore
                    // reproduces roughly the stored expiry.
                    Int32 SecExpire = Convert.ToInt32(diffExpire.TotalSeconds) - 1;
                    token.ExpiresIn = SecExpire;
                }
            }
            else
            {
                _apiCredentials = new ApiCredentials();
                Dictionary<string, string> queryParams = new Dictionary<string, string>()
                    {
                        {"response_type","code"},
                        {"scope","org1 org2 eq1 eq2 ag1 ag2 ag3 files offline_access"},
                        {"client_id", clientId },
                        {"state", "teltano-connect"},
                        {"redirect_uri",Program._callbackUrl }
                    };
                // The scope requested here is wider than the one set on reused tokens above. The
                // redirect_uri comes from the same Program field that TokenGenerate sends, as
                // OAuth requires the two to match.
                string destinationUrl = ApiClient.MontaURL(Program._baseUrlAuth, queryParams);
                // On .NET Framework, Process.Start with a URL opens the default browser.
                // Under Mono that call throws Win32Exception; xdg-open then opens the page.
                try { Process.Start(destinationUrl); }
                catch (System.ComponentModel.Win32Exception) { Process.Start("xdg-open", destinationUrl); }

                // ShowDialog blocks until the user closes the dialog. An empty code leaves token
                // as the blank instance, so the method returns null below.
                CODIGO popup = new CODIGO();
                popup.ShowDialog();
                string cod = popup.cod;
                if (!string.IsNullOrEmpty(cod))
                {
                    token = await TokenGenerate(cod);
                }
            }

            // This covers a failed request, an empty code and a response without an access token;
            // in each case nothing is saved or cached.
            if (token?.AccessToken == null) return null;

            // ExpireToken on the cached object is not set here; only the registry receives the new
            // expiry.
            Credencial_Salvar(token);
            _apiCredentials.AccessToken = token.AccessToken;
            _apiCredentials.RefreshToken = token.RefreshToken;
            _apiCredentials.ClientId = clientId;
            _apiCredentials.ClientSecret = clientSecret;

            ApiCredentials._apiCredentials = _apiCredentials;
            return _apiCredentials;

        }

        public static async Task<Token> TokenGenerate(string code)
        {
            string url = Program._baseUrlToken;
            string grantType = "authorization_code";
            string clientId = Program._clientKey;
            string clientSecret = Program._clientSecret;
            string callback = Program._callbackUrl;
            Dictionary<string, string> dictBody = new Dictionary<string, string>()
                    {
                        {"client_id",clientId},
                        {"client_secret",clientSecret},
                        {"code",code},
                        {"redirect_uri",callback},
                        {"grant_type",grantType}
                    };
            // A null response is passed on as a null token, which AutenticaAsync treats as
            // failure.
            string json = await apiClient.POST(url, dictBody);

            if (json == null) return null;

            Token token = serializer.Deserialize<Token>(json);

            return token;

        }

        public static async Task<Token> TokenRefresh(string refresh)
        {
            string url = Program._baseUrlToken;
            string grantType = "refresh_token";
            string clientId = Program._clientKey;
            string clientSecret = Program._clientSecret;
            Dictionary<string, string> dicBody = new Dictionary<string, string>()
                    {
                        {"grant_type",grantType},
                        {"client_id",clientId},
                        {"client_secret",clientSecret},
                        {"refresh_token",refresh},
                    };
            string json = await apiClient.POST(url, dicBody);

            if (json == null)
                return null;

            Token token = serializer.Deserialize<Token>(json);
            // The refresh token from the cached credentials is put on the token, so it is the one
            // saved again, whatever the server returned.
            token.RefreshToken = ApiCredentials._apiCredentials.RefreshToken;
            return token;
        }
        public static void Credencial_Salvar(Token token)
        {
            //Grava no Regedit
            string AccessToken = token.AccessToken;
            string RefreshToken = token.RefreshToken;
            int ExpiresIn = token.ExpiresIn;
            // Registry.SetValue creates this key under HKEY_CURRENT_USER if it does not exist yet.
            string mKey = "HKEY_CURRENT_USER" + "\\" + "Teltano" + "\\" + "JD";
            Registry.SetValue(mKey, "AccessToken", AccessToken);
            Registry.SetValue(mKey, "RefreshToken", RefreshToken);
            // The expiry is stored as absolute local time in invariant culture so that
            // Credencial_Ler can parse it on any machine locale.
            Registry.SetValue(mKey, "Expire", DateTime.Now.AddSeconds(ExpiresIn)
                .ToString(CultureInfo.InvariantCulture));
        }
        public static ApiCredentials Credencial_Ler()
        {
            string AccessToken = string.Empty;
            string RefreshToken = string.Empty;
            DateTime Expire = new System.DateTime();
            string mKey = "HKEY_CURRENT_USER" + "\\" + "Teltano" + "\\" + "JD";

            // Registry.GetValue returns null when the key is absent and the "" default when only
            // the value is absent. Both end up as empty strings here.
            object mACT = Registry.GetValue(mKey, "AccessToken", "");
            object mREF = Registry.GetValue(mKey, "RefreshToken", "");
            object mExp = Registry.GetValue(mKey, "Expire", "");

            if (mACT != null) { AccessToken = mACT.ToString(); }
            if (mREF != null) { RefreshToken = mREF.ToString(); }

            // If either token is empty, null is returned, which sends AutenticaAsync into the
            // browser authorization.
            if (string.IsNullOrEmpty(AccessToken) | string.IsNullOrEmpty(RefreshToken))
            {
                return null;
            }

            string Exp = mExp?.ToString() ?? "";

            // A missing or unparseable expiry falls back to DateTime.MinValue rather than failing.
            // That value lies in the past, so the tokens are treated as expired.
            if (!string.IsNullOrEmpty(Exp))
            {
                try
                {
                    Expire = Convert.ToDateTime(mExp, CultureInfo.InvariantCulture);
                }
                catch
                {
                    Expire = new System.DateTime();
                }

            }
            else
            {
                Expire = new System.DateTime();
            }

            ApiCredentials _apiCredentials = new ApiCredentials()
            {
                AccessToken = AccessToken,
                RefreshToken = RefreshToken,
                ExpireToken = Expire,
            };
            return _apiCredentials;
        }

        public static void Credencial_Limpar()
        {
            //Grava no Regedit
            Token token = new Token()
            {
                AccessToken = "",
                RefreshToken = ""
            };

            // Writing empty tokens makes the next Credencial_Ler return null, so the next
            // AutenticaAsync starts a fresh browser login.
            Credencial_Salvar(token);
            _apiCredentials = new ApiCredentials();
            // The Program flags are reset along with the cache, so later code has to authenticate
            // again to get a new API client.
            Program._autenticado = false;
            Program._apiClient = null;
        }

    }
}
