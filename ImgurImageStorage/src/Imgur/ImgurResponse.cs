/*
 * Wraps every Imgur JSON reply: the payload under data, a success flag and the numeric HTTP
 * status.
 */
using Newtonsoft.Json;

namespace ImgurImageStorage.Imgur
{
    public class ImgurResponse<T>
    {
        [JsonProperty(PropertyName = "data")]
        public T Data { get; set; }

        [JsonProperty(PropertyName = "success")]
        public bool IsSuccess { get; set; }

        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }
    }
}
