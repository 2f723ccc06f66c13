/*
 * Uploads images to a "CloudShot" folder on Google Drive and returns a shareable link. SaveImage
 * first makes sure tokens exist. If none do, it asks the user and runs SignIn's browser-based
 * OAuth flow. It then finds or creates the folder, records the folder's link and uploads. SignIn
 * listens on a local redirect URL, exchanges the returned code for tokens, and stores the account
 * name and folder link; SignOut clears them. Any tokens a GoogleDriveClient hands to the
 * SaveTokens callback are written to settings, and each step writes its changes back with
 * SaveSettings.
 */
using CloudShot.Core.Interfaces;
using CloudShot.Core.OAuth.Exceptions;
using CloudShot.Core.OAuth.Responses;
using CloudShot.Core.OAuth;
using CloudShot.Core.Types;
using CloudShot.Core.Utils;
using GoogleDriveImageStorage.GoogleDrive;
using GoogleDriveImageStorage.GoogleDrive.Responses;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GoogleDriveImageStorage
{
    public class GoogleDriveStorage : ImageStorage<GoogleDriveSettings>
    {
        public override Image Logo { get; }

        public GoogleDriveStorage()
            : base(LocalResources.StorageName, LocalResources.StorageDescription)
        {
            SettingsControl = new SettingsControl(this);
            DpiResourcesManager resourceManager = new DpiResourcesManager(LocalResources.ResourceManager);

            Logo = resourceManager.GetImage("googleDrive");
        }

        public override async Task<StorageSaveResult> SaveImage(byte[] data, string name)
        {
            try
            {
                // Without tokens the user is asked to sign in; a No answer becomes an error result
                // instead of an exception.
                if (!await ValidateAuthorization())
                {
                    return new StorageSaveResult(SavingResultCode.Error, LocalResources.UploadingCancelledByUser);
                }
                GoogleDriveClient client = new GoogleDriveClient(
                    "YOUR_CLIENT_ID.apps.googleusercontent.com",
                    "YOUR_CLIENT_SECRET",
                    SaveTokens, GetSettings().Tokens);
                // The folder lookup runs on every upload, so a folder removed from Drive is
                // recreated and its stored link refreshed.
                FileResponse folder = await GetOrCreateFolder(client, "CloudShot");
                GoogleDriveSettings settings = GetSettings();
                settings.FolderLink = folder.WebViewLink;
                SaveSettings(settings);
                FileResponse file = await client.UploadFileAsync(data, name, folder.Id);

                return new StorageSaveResult(
                    GetSettings().IsDirectLink ? file.WebContentLink.Replace("&export=download", string.Empty) : file.WebViewLink);
            }
            catch (Exception ex) when (ex is OAuthException || ex is GoogleDriveException)
            {
                // Only OAuth and Drive errors become error results; any other exception type
                // propagates to the caller.
                return new StorageSaveResult(SavingResultCode.Error, ex);
            }
        }

        private static async Task<FileResponse> GetOrCreateFolder(GoogleDriveClient client, string folderName)
        {
            FileListResponse response = await client.FindFolderAsync(folderName);

            // If several folders share the name, the first match is used, and its permissions are
            // left unchanged.
            if (response.Files.Count > 0)
            {
                return response.Files[0];
            }

            FileResponse folder = await client.CreateFolderAsync(folderName);
            // Only a newly created folder is made readable by anyone, so its contents can be
            // opened by link.
            await client.SetPermissionAsync(folder.Id, Role.Reader, PermissionType.Anyone);

            return folder;
        }

        public async Task<bool> SignIn()
        {
            // No tokens exist yet, so null is passed; tokens from the code exchange reach settings
            // through SaveTokens.
            GoogleDriveClient client = new GoogleDriveClient(
                    "YOUR_CLIENT_ID.apps.googleusercontent.com",
                    "YOUR_CLIENT_SECRET",
                    SaveTokens, null);

            // A random 32-byte, base64url-encoded state goes into the authorization URL and is
            // given to WaitCodeResponse to pair the reply with this request.
            string state = Base64Utils.GenerateRandomDataBase64Url(32);
            OAuthListener listener = new OAuthListener(null);
            listener.Start();
            SystemHelpers.OpenInBrowser(client.GetAuthorizationUrl(listener.RedirectUrl, state));

            string response;
            try
            {
                response = await listener.WaitCodeResponse(state);
            }
            finally
            {
                // The listener is stopped whether the wait completes or throws.
                listener.Stop();
            }
            // The code exchange has to come first, because the account and folder calls need the
            // tokens it produces.
            await client.GetAccessTokensAsync(response, listener.RedirectUrl);
            AboutResponse about = await client.GetAccountInfoAsync();
            FileResponse folder = await GetOrCreateFolder(client, "CloudShot");

            GoogleDriveSettings settings = GetSettings();
            settings.UserName = about.User.DisplayName;
            settings.FolderLink = folder.WebViewLink;
            SaveSettings(settings);

            // Failures surface as exceptions rather than as false.
            return true;
        }

        public void SignOut()
        {
            GoogleDriveSettings settings = GetSettings();
            // Only local state is cleared; nothing is sent to Google.
            settings.Tokens = null;
            settings.FolderLink = null;
            settings.UserName = null;
            SaveSettings(settings);
        }

        /// <summary>
        /// Both GoogleDriveClient constructions pass this as their token callback, so new tokens
        /// are saved right away.
        /// </summary>
        private void SaveTokens(OAuthTokens tokens)
        {
            GoogleDriveSettings settings = GetSettings();
            settings.Tokens = tokens;
            SaveSettings(settings);
        }

        private async Task<bool> ValidateAuthorization()
        {
            // Any stored token object counts as authorized; its validity is not checked here.
            if (!(GetSettings().Tokens is null))
            {
                return true;
            }

            if (MessageBox.Show(LocalResources.AuthorizationQuestion, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) != DialogResult.Yes)
            {
                return false;
            }

            if (!await SignIn())
            {
                return false;
            }

            return true;
        }
    }
}
