/*
 * Tests the tool center: ToolsDP, MainForm and ToolItem work against the tool list and downloads
 * served over https by the stub server, with a tools folder beside the executable. Local resets
 * that folder before each test. ToolsDP.toolsInit compares the server list with tools/tools.json,
 * a ToolItem click downloads a tool and records it in tools.json, and a later click starts the
 * tool. Controls are made and clicked on the shared Ui thread, while Wait polls from the test
 * thread. PullPicTools is checked against the keyword search page.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using UploadVisitor.Enums;
using UploadVisitor.tools;
using UploadVisitor.UI;
using UploadVisitor.UI.dataprocessing;
using Xunit;

namespace Tests
{
    public class ToolCenterTests
    {
        static readonly string ToolsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools");

        /// <summary>
        /// Deletes and recreates the tools folder; a null json leaves no tools.json, so no tool
        /// counts as installed.
        /// </summary>
        static void Local(string json)
        {
            if (Directory.Exists(ToolsPath))
            {
                Directory.Delete(ToolsPath, true);
            }
            Directory.CreateDirectory(ToolsPath);
            if (json != null)
            {
                File.WriteAllText(Path.Combine(ToolsPath, "tools.json"), json);
            }
        }

        [Fact]
        public void ToolListIsComparedWithTheLocalVersions()
        {
            Local("[{\"type\":1,\"targetVersion\":\"1.2.0.0\"},{\"type\":2,\"targetVersion\":\"1.2.0.0\"},{\"type\":6,\"targetVersion\":\"1.9.0.0\"}]");
            var dp = new ToolsDP();
            dp.toolsInit();
            // The keys follow the server list, and the local entries only set LocalStatus.
            Assert.Equal(new[] { 1, 2, 4, 5, 6 }, dp.Dict.Keys.OrderBy(k => k).ToArray());
            Assert.Equal(ToolsStatusEnum.TOOLS_STATUS_NOTUPDATE, dp.Dict[1].LocalStatus);
            Assert.Equal(ToolsStatusEnum.TOOLS_STATUS_FORCEUPDATE, dp.Dict[2].LocalStatus);
            Assert.Equal(ToolsStatusEnum.TOOLS_STATUS_FORCEUPDATE, dp.Dict[6].LocalStatus); // 1.10.0.0 is newer than 1.9.0.0
            // Type 4 has no local entry, so its LocalStatus stays null.
            Assert.Null(dp.Dict[4].LocalStatus);
            Assert.Equal(48, dp.Dict[1].toolIcon.Width);
        }

        [Fact]
        public void DownloadedToolTurnsToOpenKeepsItsVersionAndOpens()
        {
            Local(null);
            // The form is made on the Ui thread so that its async completions are pumped there.
            var form = Ui.Invoke(() => { var f = new MainForm(); f.Show(); return f; });
            // form.Controls[0] holds the ToolItems; the lookup runs on the Ui thread because it
            // reads controls.
            Func<ToolItem> item = () => Ui.Invoke(() => form.Controls[0].Controls.OfType<ToolItem>().FirstOrDefault(t => t.ToolType == 1));
            Assert.True(Wait(() => item() != null));
            var tool = item();
            Assert.Equal(ToolItem.ToolState.DownLoad, tool.DownLoaded);
            Click(tool);
            string json = Path.Combine(ToolsPath, "tools.json");
            // tools.json is written once the download finishes, so its appearance marks
            // completion.
            Assert.True(Wait(() => File.Exists(json)));
            Assert.Equal(ToolItem.ToolState.Open, tool.DownLoaded);
            Assert.True(File.Exists(Path.Combine(ToolsPath, "车图下载器.exe")));
            // The recorded version is the one from the server list.
            Assert.Equal("1.2.0.0", (string)JArray.Parse(File.ReadAllText(json)).Single()["targetVersion"]);
            Click(tool);
            // The tool process is found by reading /proc/<pid>/cmdline, which exists only on
            // Linux; a process that has exited or cannot be read is skipped through IOException.
            Func<Process> started = () => Process.GetProcesses().FirstOrDefault(p =>
            {
                try { return File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains(Path.Combine(ToolsPath, "车图下载器.exe")); }
                catch (IOException) { return false; }
            });
            Assert.True(Wait(() => started() != null));
            started().Kill();
            Ui.Invoke(() => { form.Close(); return 0; });
        }

        [Fact]
        public void FailedUpdateKeepsTheInstalledTool()
        {
            Local("[{\"type\":6,\"targetVersion\":\"1.9.0.0\"}]");
            string exe = Path.Combine(ToolsPath, "旧版助手.exe");
            File.WriteAllText(exe, "installed");
            var dp = new ToolsDP();
            dp.toolsInit();
            // The item is built by hand in the Update state, with type 6's name and url from the
            // server list.
            var tool = Ui.Invoke(() => new ToolItem { ToolName = dp.Dict[6].name, Url = dp.Dict[6].url, ToolType = 6, DownLoaded = ToolItem.ToolState.Update });
            Click(tool); // the download address answers 404
            // The wait is only 3 s and is expected to time out with the state unchanged.
            Assert.False(Wait(() => tool.DownLoaded != ToolItem.ToolState.Update, 3000));
            // The failed download left the installed file as it was.
            Assert.Equal("installed", File.ReadAllText(exe));
        }

        [Fact]
        public void PicturePullCollectsTheKeywordsImageLinks()
        {
            var pull = new PullPicTools("车图下载器", "{\"number\":10,\"keyword\":\"T恤\"}");
            pull.handleRequest();
            // Exactly 20 links come back, all distinct and all on the image path the search page
            // writes.
            Assert.Equal(20, pull.Imgs.Count);
            Assert.All(pull.Imgs, url => Assert.StartsWith("https://img.alicdn.com/tfscom/", url));
            Assert.Equal(20, pull.Imgs.Distinct().Count());
        }

        static void Click(ToolItem tool)
        {
            // btn_download is private, so it is read by reflection; PerformClick has to run on the
            // Ui thread.
            var button = (Button)typeof(ToolItem).GetField("btn_download", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tool);
            Ui.Invoke(() => { button.PerformClick(); return 0; });
        }

        /// <summary>
        /// Polls every 100 ms until done or the timeout, then checks once more, so a condition that
        /// becomes true right at the deadline still passes.
        /// </summary>
        static bool Wait(Func<bool> done, int milliseconds = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(100);
            }
            return done();
        }
    }
}
