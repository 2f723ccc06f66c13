/*
 * Tests both storages end to end: Drive sign-in, direct and view links, reuse of one folder and
 * failure with refused tokens; the Drive settings panel; and an Imgur upload of a small image and
 * of an empty one. Each test starts from fresh Drive settings saved by the constructor.
 */
using CloudShot.Core.OAuth;
using CloudShot.Core.Types;
using GoogleDriveImageStorage;
using ImgurImageStorage;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

public class Tests
{
    /// <summary>
    /// Compared byte for byte with what the returned URL serves.
    /// </summary>
    private static readonly byte[] Image = { 1, 2, 0, 255 };
    private readonly GoogleDriveStorage _drive = new GoogleDriveStorage();

    // No message loop runs here to resume a WinForms context.
    static Tests() => WindowsFormsSynchronizationContext.AutoInstall = false;

    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with default Drive settings
    /// saved.
    /// </summary>
    public Tests() => _drive.SaveSettings(new GoogleDriveSettings());

    [Fact]
    public async Task DriveSignsInAndUploadsToOneFolder()
    {
        Assert.True(await _drive.SignIn());
        GoogleDriveSettings settings = _drive.GetSettings();
        Assert.NotNull(settings.UserName);
        // With default settings, the returned URL must serve the uploaded bytes themselves.
        Assert.Equal(Image, await new HttpClient().GetByteArrayAsync((await _drive.SaveImage(Image, "a.png")).Url));

        settings.IsDirectLink = false;
        _drive.SaveSettings(settings);
        // With IsDirectLink off, the URL must be the view page, and the saved folder link must
        // stay the same across uploads.
        Assert.EndsWith("/view", (await _drive.SaveImage(Image, "a.png")).Url);
        Assert.Equal(settings.FolderLink, _drive.GetSettings().FolderLink);

        // Tokens whose refresh is refused must produce an error result rather than an exception.
        settings.Tokens = new OAuthTokens { AccessToken = "stale", RefreshToken = "refused" };
        _drive.SaveSettings(settings);
        Assert.Equal(SavingResultCode.Error, (await _drive.SaveImage(Image, "a.png")).Code);
    }

    [Fact]
    public void DriveSettingsScreenSignsOutAndKeepsIsDirectLink()
    {
        _drive.SaveSettings(new GoogleDriveSettings { Tokens = new OAuthTokens(), FolderLink = "f", UserName = "u" });
        // Controls[0] is the flow panel; its children are indexed in the order SettingsControl
        // added them.
        Control.ControlCollection controls = new SettingsControl(_drive).Controls[0].Controls;
        Assert.EndsWith(" u", controls[0].Text);
        ((CheckBox)controls[3]).Checked = false;
        ((Button)controls[1]).PerformClick();
        GoogleDriveSettings settings = _drive.GetSettings();
        // Signing out must clear the tokens, folder link and user name while keeping the false
        // IsDirectLink the checkbox saved just before.
        Assert.True(settings.Tokens is null && settings.FolderLink is null && settings.UserName is null && !settings.IsDirectLink);
        Assert.DoesNotContain(" u", controls[0].Text);
    }

    [Fact]
    public async Task ImgurUploadsOrFailsOnAnEmptyImage()
    {
        var storage = new ImgurStorage();
        Assert.Equal(Image, await new HttpClient().GetByteArrayAsync((await storage.SaveImage(Image, "a.png")).Url));
        // An empty image must fail with a message that starts with the method and status name.
        Assert.StartsWith("POST BadRequest ", (await storage.SaveImage(new byte[0], "a.png")).Message);
    }
}
