using System;
using System.Net;

namespace GoogleDriveImageStorage.GoogleDrive
{
    public class GoogleDriveException : Exception
    {
        public GoogleDriveException(string message) : base(message)
        {
        }

        public HttpStatusCode HttpStatusCode { get; set; }
    }
}
