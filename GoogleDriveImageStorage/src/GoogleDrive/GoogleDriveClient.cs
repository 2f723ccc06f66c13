/*
 * Wraps the Drive v3 REST calls the storage needs on top of OAuthClient: finding or creating a
 * folder, sharing it, uploading a file into it and reading the signed-in account. Each method
 * builds a URI, often one that limits the reply to the id and the two links, and passes method,
 * URI and body to the inherited ExecuteApiRequestAsync, which returns the reply as the given
 * response type. Failed replies go to OnErrorResponse, which turns Drive's error text into a
 * GoogleDriveException.
 */
using CloudShot.Core.OAuth;
using GoogleDriveImageStorage.GoogleDrive.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace GoogleDriveImageStorage.GoogleDrive
{
    public sealed class GoogleDriveClient : OAuthClient
    {
        /// <summary>
        /// The fields FileResponse maps; this is used bare for single-file replies and inside
        /// files(...) for the folder search.
        /// </summary>
        private const string FileFields = "id,webViewLink,webContentLink";
        private const string FolderMimeType = "application/vnd.google-apps.folder";
        private const string FilesEndpoint = "https://www.googleapis.com/drive/v3/files";

        protected override string AuthorizationEndpoint { get; } = "https://accounts.google.com/o/oauth2/v2/auth";
        protected override string TokenEndpoint { get; } = "https://oauth2.googleapis.com/token";
        protected override string Scopes { get; } = "https://www.googleapis.com/auth/drive.file";

        public GoogleDriveClient(string clientId, string clientSecret, Action<OAuthTokens> tokensUpdatedCallback, OAuthTokens tokens) : base(clientId, clientSecret, tokensUpdatedCallback, tokens)
        {
        }

        /// <summary>
        /// Matches non-trashed folders with exactly this name. The whole query expression goes
        /// through Uri.EscapeDataString, so its quotes and spaces survive in the URL. The returned
        /// Files list may be empty.
        /// </summary>
        public Task<FileListResponse> FindFolderAsync(string name) =>
            ExecuteApiRequestAsync<FileListResponse>(HttpMethod.Get, new Uri($"{FilesEndpoint}?fields=files({FileFields})&q=" + Uri.EscapeDataString($"mimeType='{FolderMimeType}' and name='{name}' and trashed=false")), null);

        public Task<FileResponse> CreateFolderAsync(string name) =>
            ExecuteApiRequestAsync<FileResponse>(HttpMethod.Post, new Uri($"{FilesEndpoint}?fields={FileFields}"), Json(new { name, mimeType = FolderMimeType }));

        /// <summary>
        /// The enum names are lowercased to the values Drive expects, so Reader and Anyone are sent
        /// as reader and anyone. The type argument object means the reply body is not used.
        /// </summary>
        public Task SetPermissionAsync(string fileId, Role role, PermissionType type) =>
            ExecuteApiRequestAsync<object>(HttpMethod.Post, new Uri($"{FilesEndpoint}/{fileId}/permissions"), Json(new { role = $"{role}".ToLower(), type = $"{type}".ToLower() }));

        public async Task<FileResponse> UploadFileAsync(byte[] data, string name, string folderId)
        {
            // A multipart/related body: the JSON metadata part (name and parent folder) comes
            // first and the raw bytes second. The using disposes the content only after the
            // awaited request has finished.
            using (var content = new MultipartContent("related") { Json(new { name, parents = new[] { folderId } }), new ByteArrayContent(data) })
                return await ExecuteApiRequestAsync<FileResponse>(HttpMethod.Post, new Uri($"https://www.googleapis.com/upload/drive/v3/files?uploadType=multipart&fields={FileFields}"), content);
        }

        public Task<AboutResponse> GetAccountInfoAsync() =>
            ExecuteApiRequestAsync<AboutResponse>(HttpMethod.Get, new Uri("https://www.googleapis.com/drive/v3/about?fields=user"), null);

        protected override void OnErrorResponse(HttpResponseMessage response, string jsonData)
        {
            // Success statuses return here, so only failed replies throw.
            if (response.IsSuccessStatusCode) return;

            // The message comes from error.message in Drive's JSON error body. If that token is
            // missing, the exception is created with a null message.
            throw new GoogleDriveException((string)JObject.Parse(jsonData).SelectToken("error.message"));
        }

        /// <summary>
        /// A UTF-8 JSON body, shared by folder creation, permission setting and upload metadata.
        /// </summary>
        private static StringContent Json(object value) => new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
    }
}
