/*
 * JSON shape of the about reply, which is reduced to the signed-in user's display name.
 */
namespace GoogleDriveImageStorage.GoogleDrive.Responses
{
    public class AboutResponse
    {
        public UserResponse User { get; set; }
    }

    public class UserResponse
    {
        public string DisplayName { get; set; }
    }
}
