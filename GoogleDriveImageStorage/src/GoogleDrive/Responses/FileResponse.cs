/*
 * Id and both links that Drive returns for a created folder or an uploaded file.
 */
namespace GoogleDriveImageStorage.GoogleDrive.Responses
{
    public class FileResponse
    {
        public string Id { get; set; }

        public string WebViewLink { get; set; }

        public string WebContentLink { get; set; }
    }
}
