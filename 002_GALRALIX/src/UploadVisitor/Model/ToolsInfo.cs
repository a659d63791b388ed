using Newtonsoft.Json;
using System.Drawing;
using UploadVisitor.Enums;

namespace UploadVisitor.Model
{
    /// <summary>
    /// 本地工具版本，保存在tools/tools.json
    /// </summary>
    public class ToolsInfo
    {
        public int type { get; set; }
        public string targetVersion { get; set; }
    }

    /// <summary>
    /// 服务器工具信息；status为0的不显示，link为外链
    /// </summary>
    public class ToolsUpdateInfo
    {
        public int type { get; set; }
        public int status { get; set; }
        public string name { get; set; }
        public string remark { get; set; }
        public string size { get; set; }
        public string url { get; set; }
        public bool link { get; set; }
        public string logo { get; set; }
        public string targetVersion { get; set; }

        [JsonIgnore]
        public Image toolIcon { get; set; }

        /// <summary>
        /// 与本地版本比较的结果，本地没有时为null
        /// </summary>
        [JsonIgnore]
        public ToolsStatusEnum? LocalStatus { get; set; }
    }

    /// <summary>
    /// 下载中的工具文件
    /// </summary>
    public class ToolFile
    {
        public ToolFile(int type, string url, string savePath)
        {
            Type = type;
            Url = url;
            SavePath = savePath;
        }

        public int Type { get; private set; }
        public string Url { get; private set; }
        public string SavePath { get; private set; }
    }

    /// <summary>
    /// 工具下载或更新完成，version为文件版本
    /// </summary>
    public delegate void ToolUpdated(int type, string version);
}
