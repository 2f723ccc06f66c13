/*
 * Builds the Drive settings panel: a sign-in status label, a sign-in/sign-out button, a link that
 * opens the upload folder and a direct-link checkbox, stacked top to bottom. None of the handlers
 * keeps a copy of the settings; each one reads them afresh from the storage. The checkbox writes
 * its new state straight back through SaveSettings.
 */
using CloudShot.Core.Utils;
using System.Windows.Forms;

namespace GoogleDriveImageStorage
{
    public class SettingsControl : UserControl
    {
        public SettingsControl(GoogleDriveStorage storage)
        {
            var userLabel = new Label { AutoSize = true };
            var signButton = new Button();
            var folderLink = new LinkLabel { Text = LocalResources.OpenFolder };
            // The checkbox starts from the saved value, so changing Checked later raises
            // CheckedChanged and saves.
            var directLink = new CheckBox { Text = LocalResources.DirectLink, Checked = storage.GetSettings().IsDirectLink };

            // Signed-in state depends only on whether Tokens is null. The method runs once at
            // build time and again after every sign-in or sign-out, so the label and button text
            // follow the saved tokens.
            void ShowState()
            {
                GoogleDriveSettings settings = storage.GetSettings();
                userLabel.Text = settings.Tokens is null ? LocalResources.NotSignedIn : string.Format(LocalResources.SignedInAs, settings.UserName);
                signButton.Text = settings.Tokens is null ? LocalResources.SignIn : LocalResources.SignOut;
            }

            signButton.Click += async (sender, e) =>
            {
                // SignIn is awaited but SignOut is not. ShowState runs after either one and
                // rereads the settings that call left behind.
                if (storage.GetSettings().Tokens is null)
                    await storage.SignIn();
                else
                    storage.SignOut();
                ShowState();
            };
            folderLink.LinkClicked += (sender, e) => SystemHelpers.OpenInBrowser(storage.GetSettings().FolderLink);
            directLink.CheckedChanged += (sender, e) =>
            {
                GoogleDriveSettings settings = storage.GetSettings();
                settings.IsDirectLink = directLink.Checked;
                storage.SaveSettings(settings);
            };
            ShowState();
            // The order of the children sets their index in the panel: 0 label, 1 button, 2 folder
            // link, 3 checkbox. The tests index them this way.
            Controls.Add(new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Controls = { userLabel, signButton, folderLink, directLink } });
        }
    }
}
