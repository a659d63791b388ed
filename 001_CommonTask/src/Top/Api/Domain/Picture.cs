using Newtonsoft.Json;

namespace Top.Api.Domain
{
    /// <summary>
    /// 图片空间的图片
    /// </summary>
    public class Picture
    {
        [JsonProperty("picture_path")]
        public string PicturePath { get; set; }
    }

    /// <summary>
    /// 图片空间的分类
    /// </summary>
    public class PictureCategory
    {
        [JsonProperty("picture_category_id")]
        public long PictureCategoryId { get; set; }

        [JsonProperty("picture_category_name")]
        public string PictureCategoryName { get; set; }
    }
}
