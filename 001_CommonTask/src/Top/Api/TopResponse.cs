using Newtonsoft.Json;

namespace Top.Api
{
    /// <summary>
    /// 响应基类，错误时由error_response的code、msg、sub_code、sub_msg填充
    /// </summary>
    public abstract class TopResponse
    {
        [JsonProperty("code")]
        public string ErrCode { get; set; }

        [JsonProperty("msg")]
        public string ErrMsg { get; set; }

        [JsonProperty("sub_code")]
        public string SubErrCode { get; set; }

        [JsonProperty("sub_msg")]
        public string SubErrMsg { get; set; }

        /// <summary>
        /// 响应原始内容
        /// </summary>
        [JsonIgnore]
        public string Body { get; set; }

        [JsonIgnore]
        public bool IsError
        {
            get { return !string.IsNullOrEmpty(ErrCode) || !string.IsNullOrEmpty(SubErrCode); }
        }
    }
}
