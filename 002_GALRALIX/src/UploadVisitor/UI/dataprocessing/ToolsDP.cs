/*
 * Loads the tool catalogue. toolsInit fetches the server's update list as text, reads any local
 * tools.json into ToolInfos, then calls initdata. initdata parses the server list into Dict keyed
 * by tool type and downloads each logo. It then marks each local tool's server entry as
 * not-updated or force-update by comparing versions. Callers must run toolsInit before reading
 * RefreshData or Dict, and Dict is never cleared, so entries from earlier runs stay. Exceptions
 * thrown inside toolsInit are only written to the console.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UploadVisitor.Enums;
using UploadVisitor.Model;
using UploadVisitor.Utils;

namespace UploadVisitor.UI.dataprocessing
{
    public class ToolsDP
    {
		private List<ToolsInfo> tools;
        public List<ToolsInfo> ToolInfos
        {
            get { return tools; }
            set { tools= value; }
        }

        /// <summary>
        /// Raw text of the server response; it stays empty until toolsInit runs, and initdata
        /// treats empty as no response.
        /// </summary>
        private string refreshdata = "";

        public string RefreshData
        {
            get { return refreshdata; }
        }

        /// <summary>
        /// Server update entries keyed by type; a later entry with the same type replaces an
        /// earlier one.
        /// </summary>
        private Dictionary<int, ToolsUpdateInfo> dict = new Dictionary<int, ToolsUpdateInfo>();

        public ToolsDP()
        {
            
        }


        /// <summary>
        /// 工具初始化
        /// </summary>
        public void toolsInit()
        {
            string toolsPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools");
            string jsonpath = System.IO.Path.Combine(toolsPath, "tools.json");
            // Cleared first so a missing or empty tools.json leaves ToolInfos null rather than a
            // previous list.
            tools = null;
            try
            {

                string url = "https://pc.toolvendor.example/ToolCenter/getToolsVersion";
                // If this call throws, the directory and file steps and initdata are all skipped
                // and tools stays null.
                refreshdata = HttpUtils.HttpGetText(url);
                if (!System.IO.Directory.Exists(toolsPath))
                    System.IO.Directory.CreateDirectory(toolsPath);
                if (System.IO.File.Exists(jsonpath))
                {
                    string res = FileUtils.ReadText(jsonpath);
                    if (!string.IsNullOrEmpty(res))
                        tools = JsonConvert.DeserializeObject<List<ToolsInfo>>(res);
                }
                initdata();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }


        public Dictionary<int, ToolsUpdateInfo> Dict
        {
            get
            {
                return dict;
            }
        }

        private void initdata()
        {
            if (string.IsNullOrEmpty(RefreshData))
            {
                Console.WriteLine("No Response");
                return;
            }
            Console.WriteLine(RefreshData);

            try
            {
                // A parse failure or a failing icon download is swallowed by the empty catch
                // below; entries added to dict before the failure remain.
                List<ToolsUpdateInfo> updateInfos = JsonConvert.DeserializeObject<List<ToolsUpdateInfo>>(RefreshData);

                if (updateInfos?.Count > 0)
                {
                    foreach (ToolsUpdateInfo updateinfo in updateInfos)
                    {
                        // Entries with status 0 are skipped, so their types get no update entry
                        // and matching local tools are left unmarked.
                        if (updateinfo.status != 0)
                        {
                            dict[updateinfo.type] = updateinfo;
                            if (!string.IsNullOrEmpty(updateinfo.logo))
                            {
                                updateinfo.toolIcon = HttpUtils.HttpGetImage(updateinfo.logo);
                            }
                        }
                    }
                }

            }
            catch
            {

            }

            if (tools != null && tools.Count > 0)
            {
                for(int i=0;i<tools.Count; i++)
                {
                    if (dict.ContainsKey(tools[i].type))
                    {
                        if (CompareVersion(dict[tools[i].type].targetVersion, tools[i].targetVersion) <= 0)
                        {
                            //服务器的版本不大于本地的版本就认为是没有更新
                            dict[tools[i].type].LocalStatus = ToolsStatusEnum.TOOLS_STATUS_NOTUPDATE;
                        }
                        //如果是本地的版本小于服务器的版本就更新
                        else if (CompareVersion(dict[tools[i].type].targetVersion, tools[i].targetVersion) > 0)
                        {
                            dict[tools[i].type].LocalStatus = ToolsStatusEnum.TOOLS_STATUS_FORCEUPDATE;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// 版本号逐段按数字比较，1.10.0.0大于1.9.0.0；不是版本号时按字符串比较
        /// </summary>
        private static int CompareVersion(string server, string local)
        {
            Version s, l;
            // Numeric comparison needs both strings to parse as System.Version; otherwise it falls
            // back to culture-sensitive string comparison, where "1.10b" sorts before "1.9b"
            // because '1' precedes '9'.
            if (Version.TryParse(server, out s) && Version.TryParse(local, out l))
            {
                return s.CompareTo(l);
            }
            return string.Compare(server, local);
        }
    }
}
