/*
 * JSON model of an Imgur account, holding only its id.
 */
using Newtonsoft.Json;

namespace ImgurImageStorage.Imgur
{
    public class AccountModel
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
    }
}
