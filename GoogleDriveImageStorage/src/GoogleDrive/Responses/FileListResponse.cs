/*
 * Holds the files a folder search returns; the list may be empty.
 */
using System.Collections.Generic;

namespace GoogleDriveImageStorage.GoogleDrive.Responses
{
    public class FileListResponse
    {
        public List<FileResponse> Files { get; set; }
    }
}
