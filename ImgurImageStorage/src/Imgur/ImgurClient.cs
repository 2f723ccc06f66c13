/*
 * Talks to the Imgur API on top of the OAuthClient base class. Two factory methods fix the client
 * as anonymous or code flow at creation, and that choice decides how uploads are sent. Anonymous
 * uploads carry a Client-ID header built from the client id. Code-flow uploads and account queries
 * go through the base class's token-based request path. Overridden hooks tell the base class when
 * a 403 reply means the token must be refreshed, and turn Imgur error replies into ImgurException
 * or OAuthException.
 */
using CloudShot.Core.OAuth;
using CloudShot.Core.OAuth.Exceptions;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ImgurImageStorage.Imgur
{
    public sealed class ImgurClient : OAuthClient
    {
        private enum AuthType
        {
            Anonymous,
            Code
        }

        public const string RedirectUrlCodeFlow = "http://localhost";
        private const string ImageEndpointUrl = "https://api.imgur.com/3/image";
        private const string AccountInfoEndpoint = "https://api.imgur.com/3/account/me";

        protected override string AuthorizationEndpoint { get; } = "https://api.imgur.com/oauth2/authorize";
        protected override string TokenEndpoint { get; } = "https://api.imgur.com/oauth2/token";
        protected override string Scopes { get; } = "";

        /// <summary>
        /// Built once in the constructor from the client id; only anonymous uploads use it.
        /// </summary>
        private readonly AuthenticationHeaderValue _anonymousAuthHeader;
        private readonly AuthType _authType;

        public string AccessToken { get; set; }

        public bool IsAnonymous => _authType == AuthType.Anonymous;

        /// <summary>
        /// Only checks that a token string is present; it says nothing about whether the server
        /// still accepts it.
        /// </summary>
        public bool IsAuthenticated => !string.IsNullOrEmpty(AccessToken);

        private ImgurClient(string clientId, string clientSecret, AuthType authType, Action<OAuthTokens> tokensUpdatedCallback, OAuthTokens tokens) : base(clientId, clientSecret, tokensUpdatedCallback, tokens)
        {
            _authType = authType;
            _anonymousAuthHeader = new AuthenticationHeaderValue("Client-ID", clientId);
        }

        /// <summary>
        /// An anonymous client has no secret, no tokens and a callback that ignores token updates.
        /// </summary>
        public static ImgurClient CreateAnonymousFlow(string clientId) =>
            new ImgurClient(clientId, null, AuthType.Anonymous, tokens => { }, null);

        public static ImgurClient CreateCodeFlow(string clientId, string clientSecret, Action<OAuthTokens> tokensUpdatedCallback, OAuthTokens tokens) =>
            new ImgurClient(clientId, clientSecret, AuthType.Code, tokensUpdatedCallback, tokens);

        /// <summary>
        /// Always false for anonymous clients, whatever the URL.
        /// </summary>
        public bool CheckRedirectUrl(Uri redirectUrl) =>
            _authType == AuthType.Code && redirectUrl.AbsoluteUri.StartsWith(RedirectUrlCodeFlow);

        protected override bool IsRefreshTokenNeeded(HttpResponseMessage response)
        {
            // A 403 only forces a refresh when its body contains this exact Imgur message; any
            // other reply is left to the base class's rules.
            if (response.StatusCode == HttpStatusCode.Forbidden && response.Content.ReadAsStringAsync().Result.Contains("The access token provided is invalid"))
                return true;
            return base.IsRefreshTokenNeeded(response);
        }

        public async Task<AccountModel> GetAccountInfoAsync()
        {
            // Always takes the token-based path, even on an anonymous client, and unwraps the
            // payload from the data envelope.
            ImgurResponse<AccountModel> response = await ExecuteApiRequestAsync<ImgurResponse<AccountModel>>(HttpMethod.Get, new Uri(AccountInfoEndpoint), null);

            return response.Data;
        }

        public async Task<ImageModel> UploadImageAsync(byte[] image, string imageName)
        {
            // The stream and contents are disposed only after the awaited request finishes,
            // because the request reads them while it is being sent.
            using (MemoryStream imageMemoryStream = new MemoryStream(image))
            {
                using (StreamContent streamContent = new StreamContent(imageMemoryStream))
                {
                    using (MultipartFormDataContent content = new MultipartFormDataContent())
                    {
                        // Imgur reads the file from the form field named "image"; imageName
                        // becomes its file name.
                        content.Add(streamContent, "image", imageName);

                        var imageUploadEndpoint = new Uri(ImageEndpointUrl);

                        // Anonymous clients send the prebuilt Client-ID header; code-flow clients
                        // rely on the base class to authorize the request.
                        var response = _authType == AuthType.Anonymous
                            ? await ExecuteRequestAsync<ImgurResponse<ImageModel>>(HttpMethod.Post, imageUploadEndpoint, _anonymousAuthHeader, content)
                            : await ExecuteApiRequestAsync<ImgurResponse<ImageModel>>(HttpMethod.Post, imageUploadEndpoint, content);

                        return response.Data;
                    }
                }
            }
        }

        protected override void OnErrorResponse(HttpResponseMessage response, string jsonData)
        {
            // Successful replies are left alone; only failures are parsed and thrown.
            if (response.IsSuccessStatusCode) return;

            // Expects the failure body to be an Imgur envelope whose data holds error, request and
            // method.
            var errorModel = JsonConvert.DeserializeObject<ImgurResponse<ErrorModel>>(jsonData).Data;
            throw new ImgurException(errorModel.ErrorMessage)
            {
                HttpStatusCode = response.StatusCode,
                Method = errorModel.Method,
                Request = errorModel.Request
            };
        }

        protected override void OnAuthErrorResponse(HttpResponseMessage response, string jsonData)
        {
            // The null check lets a body that deserializes to nothing fall through to the base
            // handler instead of throwing here.
            var errorModel = JsonConvert.DeserializeObject<ImgurResponse<ErrorModel>>(jsonData)?.Data;
            if (errorModel != null)
                throw new OAuthException(string.Empty)
                {
                    ErrorCode = errorModel.ErrorMessage,
                    ErrorUri = errorModel.Request,
                    HttpStatusCode = response.StatusCode,
                    Method = errorModel.Method,
                    Request = errorModel.Request
                };
            base.OnAuthErrorResponse(response, jsonData);
        }
    }
}
