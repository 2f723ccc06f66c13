/*
 * Persisted Google Drive storage state: OAuth tokens, the upload folder link and the signed-in
 * display name.
 */
using CloudShot.Core.Converters.Json;
using CloudShot.Core.OAuth;
using Newtonsoft.Json;

namespace GoogleDriveImageStorage
{
    public class GoogleDriveSettings
    {
        public OAuthTokens Tokens { get; set; }

        public string FolderLink { get; set; }

        [JsonConverter(typeof(SecureJsonConverter))]
        public string UserName { get; set; }

        /// <summary>
        /// Defaults to true, so SaveImage returns content links.
        /// </summary>
        public bool IsDirectLink { get; set; } = true;
    }
}
