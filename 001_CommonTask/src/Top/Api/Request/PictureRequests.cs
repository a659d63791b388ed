using CommonTask.Util;
using System.Collections.Generic;
using Top.Api.Response;

namespace Top.Api.Request
{
    /// <summary>
    /// TOP API: taobao.picture.upload
    /// </summary>
    public class PictureUploadRequest : BaseTopRequest<PictureUploadResponse>, ITopUploadRequest<PictureUploadResponse>
    {
        public long? PictureCategoryId { get; set; }
        public FileItem Img { get; set; }
        public string ImageInputTitle { get; set; }
        public string Title { get; set; }
        public string ClientType { get; set; }
        public bool? IsHttps { get; set; }

        public override string GetApiName()
        {
            return "taobao.picture.upload";
        }

        public override IDictionary<string, string> GetParameters()
        {
            return new Dictionary<string, string>
            {
                { "picture_category_id", Format(PictureCategoryId) },
                { "image_input_title", ImageInputTitle },
                { "title", Title },
                { "client_type", ClientType },
                { "is_https", IsHttps?.ToString().ToLower() }
            };
        }

        public IDictionary<string, FileItem> GetFileParameters()
        {
            return new Dictionary<string, FileItem> { { "img", Img } };
        }
    }

    /// <summary>
    /// TOP API: taobao.picture.category.get
    /// </summary>
    public class PictureCategoryGetRequest : BaseTopRequest<PictureCategoryGetResponse>
    {
        public string Type { get; set; }
        public long? ParentId { get; set; }

        public override string GetApiName()
        {
            return "taobao.picture.category.get";
        }

        public override IDictionary<string, string> GetParameters()
        {
            return new Dictionary<string, string> { { "type", Type }, { "parent_id", Format(ParentId) } };
        }
    }

    /// <summary>
    /// TOP API: taobao.picture.category.add
    /// </summary>
    public class PictureCategoryAddRequest : BaseTopRequest<PictureCategoryAddResponse>
    {
        public string PictureCategoryName { get; set; }
        public long? ParentId { get; set; }

        public override string GetApiName()
        {
            return "taobao.picture.category.add";
        }

        public override IDictionary<string, string> GetParameters()
        {
            return new Dictionary<string, string> { { "picture_category_name", PictureCategoryName }, { "parent_id", Format(ParentId) } };
        }
    }
}
