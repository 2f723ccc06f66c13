/*
 * Uploads images to Imgur anonymously, with no account or saved settings. Each save creates a new
 * anonymous client from the app's client id and returns the image link as the result URL. Imgur
 * failures come back as an error result instead of an exception.
 */
using CloudShot.Core.Interfaces;
using CloudShot.Core.Types;
using CloudShot.Core.Utils;
using ImgurImageStorage.Imgur;
using System.Drawing;
using System.Threading.Tasks;

namespace ImgurImageStorage
{
    public class ImgurStorage : ImageStorage
    {
        public override Image Logo { get; } = new DpiResourcesManager(LocalResources.ResourceManager).GetImage("imgur");

        public ImgurStorage()
            : base(LocalResources.StorageName, LocalResources.StorageDescription)
        {
        }

        public override async Task<StorageSaveResult> SaveImage(byte[] data, string name)
        {
            try
            {
                return new StorageSaveResult((await ImgurClient.CreateAnonymousFlow(ImgurAppCredentials.ClientId).UploadImageAsync(data, name)).Link);
            }
            catch (ImgurException ex)
            {
                // Only ImgurException becomes an error result; any other exception reaches the
                // caller.
                return new StorageSaveResult(SavingResultCode.Error, ex);
            }
        }
    }
}
