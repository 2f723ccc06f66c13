/*
 * Exception that carries the message Drive returns when an API request fails.
 */
using System;

namespace GoogleDriveImageStorage.GoogleDrive
{
    public class GoogleDriveException : Exception
    {
        public GoogleDriveException(string message) : base(message)
        {
        }
    }
}
