using CommonTask.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CommonTask.Util
{
    /// <summary>
    /// Reads an item's h5 detail answer and its mobile description into SourceData.
    /// </summary>
    public class DataAnalyze
    {
        private readonly OriginType originType;
        private readonly WebUtils webUtils = new WebUtils();
        private const string descApi = "http://hws.m.taobao.com/cache/desc/5.0?id={0}";

        public DataAnalyze(OriginType originType)
        {
            this.originType = originType;
        }

        public SourceData getData(string wapData, string itemId)
        {
            var sd = new SourceData();
            var json = JObject.Parse(wapData);
            sd.Success = json["ret"]?.FirstOrDefault()?.ToString().StartsWith("SUCCESS") == true;
            if (!sd.Success)
            {
                return sd;
            }
            var images = json.SelectToken("data.item.images") as JArray;
            if (images != null)
            {
                sd.TopGallery = images.Select(i => ToGallery(i.ToString())).ToList();
            }
            var props = json.SelectToken("data.skuBase.props") as JArray;
            if (props != null)
            {
                foreach (var image in props.SelectMany(p => p["values"] ?? new JArray()).Select(v => v["image"]?.ToString()))
                {
                    if (!string.IsNullOrEmpty(image) && !sd.skuImage.Any(s => s.original_url == image))
                    {
                        sd.skuImage.Add(new SkuImage { original_url = image });
                    }
                }
            }

            var desc = JObject.Parse(webUtils.DoGet(string.Format(descApi, itemId)));
            sd.OtherMassage = desc["pcDescContent"]?.ToString() ?? "";
            sd.DetailGallery = Regex.Matches(sd.OtherMassage, "<img[^>]*?src=\"([^\"]+)\"", RegexOptions.IgnoreCase)
                .Cast<Match>().Select(m => m.Groups[1].Value).Distinct().Select(ToGallery).ToList();
            var pages = desc.SelectToken("wdescContent.pages")?.ToObject<List<string>>() ?? new List<string>();
            sd.WirelessMessage = JsonConvert.SerializeObject(pages);
            if (originType == OriginType.TB)
            {
                sd.DetailGallery_wx = pages.Select(p => Regex.Match(p, "^<img>(.*?)</img>$")).Where(m => m.Success)
                    .Select(m => m.Groups[1].Value).Distinct().Select(ToGallery).ToList();
            }
            return sd;
        }

        private static Gallery ToGallery(string link)
        {
            return link.StartsWith("//") ? new Gallery("https:" + link) { prefix = "https:" } : new Gallery(link);
        }
    }
}
