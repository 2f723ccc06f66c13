// Stand-in for the host's Core library: only what the plug-ins call.
using CloudShot.Core.OAuth.Exceptions;
using CloudShot.Core.OAuth.Responses;
using CloudShot.Core.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using static CloudShot.Core.Utils.SystemHelpers;
using static System.Uri;

namespace CloudShot.Core.Interfaces
{
    public abstract class ImageStorage
    {
        protected ImageStorage(string name, string description) => Name = name;

        public string Name { get; }
        public abstract Image Logo { get; }
        public Control SettingsControl { get; protected set; }

        public abstract Task<StorageSaveResult> SaveImage(byte[] data, string name);
    }

    public abstract class ImageStorage<TSettings> : ImageStorage where TSettings : new()
    {
        protected ImageStorage(string name, string description) : base(name, description)
        {
        }

        private string SettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CloudShot", GetType().FullName + ".json");

        public TSettings GetSettings() => File.Exists(SettingsPath) ? JsonConvert.DeserializeObject<TSettings>(File.ReadAllText(SettingsPath)) : new TSettings();

        public void SaveSettings(TSettings settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
            File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(settings));
        }
    }
}

namespace CloudShot.Core.Types
{
    public enum SavingResultCode
    {
        Success,
        Error
    }

    public class StorageSaveResult
    {
        public StorageSaveResult(string url) => Url = url;

        public StorageSaveResult(SavingResultCode code, string message) => (Code, Message) = (code, message);

        public StorageSaveResult(SavingResultCode code, Exception exception) : this(code, exception.Message)
        {
        }

        public SavingResultCode Code { get; }
        public string Url { get; }
        public string Message { get; }
    }
}

namespace CloudShot.Core.OAuth
{
    public class OAuthTokens
    {
        [JsonProperty("access_token")] public string AccessToken { get; set; }
        [JsonProperty("refresh_token")] public string RefreshToken { get; set; }
    }

    public abstract class OAuthClient
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly string _clientId, _clientSecret;
        private readonly Action<OAuthTokens> _tokensUpdated;
        private OAuthTokens _tokens;

        protected OAuthClient(string clientId, string clientSecret, Action<OAuthTokens> tokensUpdatedCallback, OAuthTokens tokens) =>
            (_clientId, _clientSecret, _tokensUpdated, _tokens) = (clientId, clientSecret, tokensUpdatedCallback, tokens);

        protected abstract string AuthorizationEndpoint { get; }
        protected abstract string TokenEndpoint { get; }
        protected abstract string Scopes { get; }

        public string GetAuthorizationUrl(string redirectUrl, string state) =>
            $"{AuthorizationEndpoint}?response_type=code&client_id={EscapeDataString(_clientId)}&redirect_uri={EscapeDataString(redirectUrl)}&scope={EscapeDataString(Scopes)}&state={EscapeDataString(state)}";

        public Task GetAccessTokensAsync(string code, string redirectUrl) =>
            RequestTokensAsync(new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = redirectUrl });

        private async Task RequestTokensAsync(Dictionary<string, string> form)
        {
            form["client_id"] = _clientId;
            form["client_secret"] = _clientSecret;
            using (var response = await Http.PostAsync(ToApiStub(new Uri(TokenEndpoint)), new FormUrlEncodedContent(form)))
            {
                string json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    OnAuthErrorResponse(response, json);
                _tokensUpdated(_tokens = JsonConvert.DeserializeObject<OAuthTokens>(json));
            }
        }

        protected Task<T> ExecuteApiRequestAsync<T>(HttpMethod method, Uri uri, HttpContent content) => ExecuteRequestAsync<T>(method, uri, null, content);

        protected async Task<T> ExecuteRequestAsync<T>(HttpMethod method, Uri uri, AuthenticationHeaderValue authorization, HttpContent content)
        {
            var request = new HttpRequestMessage(method, ToApiStub(uri)) { Content = content };
            request.Headers.Authorization = authorization ?? new AuthenticationHeaderValue("Bearer", _tokens?.AccessToken);
            using (var response = await Http.SendAsync(request))
            {
                if (authorization is null && IsRefreshTokenNeeded(response))
                {
                    await RequestTokensAsync(new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = _tokens?.RefreshToken });
                    return await ExecuteRequestAsync<T>(method, uri, new AuthenticationHeaderValue("Bearer", _tokens.AccessToken), content);
                }
                string json = await response.Content.ReadAsStringAsync();
                OnErrorResponse(response, json);
                return JsonConvert.DeserializeObject<T>(json);
            }
        }

        protected virtual bool IsRefreshTokenNeeded(HttpResponseMessage response) => response.StatusCode == HttpStatusCode.Unauthorized;

        protected abstract void OnErrorResponse(HttpResponseMessage response, string jsonData);

        protected virtual void OnAuthErrorResponse(HttpResponseMessage response, string jsonData)
        {
            var error = JsonConvert.DeserializeObject<ErrorResponse>(jsonData);
            throw new OAuthException(error?.ErrorDescription ?? response.ReasonPhrase);
        }
    }

    public class OAuthListener
    {
        private readonly HttpListener _listener = new HttpListener();

        public OAuthListener(string page)
        {
        }

        public string RedirectUrl { get; private set; }

        public void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _listener.Prefixes.Add(RedirectUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
            probe.Stop();
            _listener.Start();
        }

        public async Task<string> WaitCodeResponse(string state)
        {
            var context = await _listener.GetContextAsync();
            context.Response.Close();
            var query = context.Request.QueryString;
            if (query["error"] != null || query["state"] != state)
                throw new OAuthException(query["error"] ?? "Wrong state");
            return query["code"];
        }

        public void Stop() => _listener.Stop();
    }
}

namespace CloudShot.Core.OAuth.Exceptions
{
    public class OAuthException : Exception
    {
        public OAuthException(string message) : base(message)
        {
        }

        public string ErrorCode { get; set; }
        public string ErrorUri { get; set; }
        public HttpStatusCode HttpStatusCode { get; set; }
        public string Method { get; set; }
        public string Request { get; set; }
    }
}

namespace CloudShot.Core.OAuth.Responses
{
    public class ErrorResponse
    {
        [JsonProperty("error_description")] public string ErrorDescription { get; set; }
    }
}

namespace CloudShot.Core.Utils
{
    public class DpiResourcesManager
    {
        private readonly ResourceManager _resourceManager;

        public DpiResourcesManager(ResourceManager resourceManager) => _resourceManager = resourceManager;

        public Image GetImage(string name) => Image.FromStream(new MemoryStream((byte[])_resourceManager.GetObject(name)));
    }

    public static class Base64Utils
    {
        public static string GenerateRandomDataBase64Url(int byteCount)
        {
            var data = new byte[byteCount];
            new RNGCryptoServiceProvider().GetBytes(data);
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }

    public static class SystemHelpers
    {
        // API_STUB_URL, when set, takes the place of scheme, host and port.
        internal static Uri ToApiStub(Uri uri) =>
            Environment.GetEnvironmentVariable("API_STUB_URL") is string stub ? new Uri(new Uri(stub), uri.PathAndQuery) : uri;

        // A browser whose user approves the sign-in.
        public static void OpenInBrowser(string url) => Task.Run(() => new HttpClient().GetAsync(ToApiStub(new Uri(url))));
    }
}

namespace CloudShot.Core.Converters.Json
{
    public class SecureJsonConverter : JsonConverter<string>
    {
        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer) =>
            writer.WriteValue(Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser)));

        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer) =>
            reader.Value is string text ? Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser)) : null;
    }
}
