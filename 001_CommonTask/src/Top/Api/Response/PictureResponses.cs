/*
 * Response types for the picture-space calls, which Newtonsoft fills from the *_response object
 * that TopJsonParser hands over with wrapped lists already unwrapped.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Top.Api.Domain;

namespace Top.Api.Response
{
    /// <summary>
    /// taobao.picture.upload
    /// </summary>
    public class PictureUploadResponse : TopResponse
    {
        [JsonProperty("picture")]
        public Picture Picture { get; set; }
    }

    /// <summary>
    /// taobao.picture.category.get; an empty picture space answers no list.
    /// </summary>
    public class PictureCategoryGetResponse : TopResponse
    {
        /// <summary>
        /// TopJsonParser has already turned {"picture_category":[...]} into the bare array here;
        /// when the key is absent the initializer keeps the list empty, never null.
        /// </summary>
        [JsonProperty("picture_categories")]
        public List<PictureCategory> PictureCategories { get; set; } = new List<PictureCategory>();
    }

    /// <summary>
    /// taobao.picture.category.add
    /// </summary>
    public class PictureCategoryAddResponse : TopResponse
    {
        [JsonProperty("picture_category")]
        public PictureCategory PictureCategory { get; set; }
    }
}
