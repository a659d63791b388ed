using System.Collections.Generic;

namespace CommonTask.Model
{
    /// <summary>
    /// What DataAnalyze reads from an item: its gallery, description, wireless and sku images,
    /// with the description HTML and the wireless pages as text.
    /// </summary>
    public class SourceData
    {
        public bool Success { get; set; }
        public List<Gallery> TopGallery { get; set; } = new List<Gallery>();
        public List<Gallery> DetailGallery { get; set; } = new List<Gallery>();
        public List<Gallery> DetailGallery_wx { get; set; } = new List<Gallery>();
        public List<SkuImage> skuImage { get; set; } = new List<SkuImage>();
        public string OtherMassage { get; set; } = "";
        public string WirelessMessage { get; set; } = "";
    }

    /// <summary>
    /// An image link. A protocol-relative link (//host/...) has url "https:" + link and prefix
    /// "https:"; any other link is kept as it is, with an empty prefix.
    /// </summary>
    public class Gallery
    {
        public Gallery(string url)
        {
            this.url = url;
        }

        public string url { get; set; }
        public string type { get; set; }
        public string prefix { get; set; } = "";
    }

    public class SkuImage
    {
        public string original_url { get; set; }
    }

    public class SourceWare
    {
        public List<Gallery> gally { get; set; }
    }
}
