/*
 * Holds the only role and grantee type that SetPermissionAsync sends, lowercased.
 */
namespace GoogleDriveImageStorage.GoogleDrive
{
    public enum Role
    {
        Reader
    }

    public enum PermissionType
    {
        Anyone
    }
}
