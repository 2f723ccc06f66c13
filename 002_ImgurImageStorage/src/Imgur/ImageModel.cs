using Newtonsoft.Json;

namespace ImgurImageStorage.Imgur
{
    public class ImageModel
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "link")]
        public string Link { get; set; }
    }
}
