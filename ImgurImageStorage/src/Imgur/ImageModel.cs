/*
 * JSON model of an uploaded Imgur image, holding only its public link.
 */
using Newtonsoft.Json;

namespace ImgurImageStorage.Imgur
{
    public class ImageModel
    {
        [JsonProperty(PropertyName = "link")]
        public string Link { get; set; }
    }
}
