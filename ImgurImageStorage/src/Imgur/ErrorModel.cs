/*
 * Maps the data object of an Imgur error reply: error text, the request path and the HTTP method.
 */
using Newtonsoft.Json;

namespace ImgurImageStorage.Imgur
{
    public class ErrorModel
    {
        [JsonProperty(PropertyName = "error")]
        public string ErrorMessage { get; set; }

        [JsonProperty(PropertyName = "request")]
        public string Request { get; set; }

        [JsonProperty(PropertyName = "method")]
        public string Method { get; set; }
    }
}
