/*
 * Holds the application's Imgur client id and secret as constants.
 */
namespace ImgurImageStorage
{
    internal static class ImgurAppCredentials
    {
        public const string ClientId = "YOUR_CLIENT_ID";
        public const string ClientSecret = "YOUR_CLIENT_SECRET";
    }
}
