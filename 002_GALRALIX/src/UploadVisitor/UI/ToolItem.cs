/*
 * A list-row control shows one tool's icon, name, remark and size, plus a button whose action
 * depends on the DownLoaded state. In the Open state a click starts tools/<ToolName>.exe under the
 * application folder. In the Link state it opens Url in the system handler. Otherwise it downloads
 * Url over https into tools/temp. The completion handler then copies the file into tools, deletes
 * the temporary copy, switches the state to Open and reports the file version through toolUpdated.
 * ToolName must match the executable's file name, because every path is built from it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using UploadVisitor.Model;
using UploadVisitor.UI.sys;

namespace UploadVisitor.UI
{
    public class ToolItem : UserControl
    {
        /// <summary>
        /// Called after a successful download or update with ToolType and the new file's version
        /// string; may be left null.
        /// </summary>
        public ToolUpdated toolUpdated;
        public enum ToolState
        {
            DownLoad,
            Update,
            Open,
            Link
        }
        /// <summary>
        /// Default values shown until the matching properties are set.
        /// </summary>
        Image toolIcon = Properties.Resources.pict;
        string toolname = "tool";
        string remark = "工具";
        string _space = "0.00K";
        private int _tooltype;
        private ToolState _downloaded;

        private IContainer components = null;
        private Label lbe_icon;
        private Label lbe_memo;
        private Label lbe_name;
        private ButtonEx btn_download;
        private Label lbe_space;

        public ToolItem()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Only carried into ToolFile with each download and handed back through toolUpdated.
        /// </summary>
        public int ToolType { get => _tooltype; set => _tooltype = value; }

        public Image ToolIcon
        {
            get { return toolIcon; }
            set
            {
                // A null value is ignored, so the label keeps its previous image.
                if (value != null)
                {
                    toolIcon = value;
                    lbe_icon.Image = toolIcon;
                }
            }
        }
        [Browsable(true)]
        public string ToolName
        {
            get { return toolname; }
            set
            {
                toolname = value;
                this.lbe_name.Text = toolname;
                Invalidate();
            }
        }
        [Browsable(true)]
        public string Remark
        {
            get { return remark; }
            set { remark = value; lbe_memo.Text = remark;
                Invalidate();
            }
        }

        [Browsable(true)]
        public string Space
        {
            get { return  _space; }
            set
            {
                _space = value;
                this.lbe_space.Text = _space;
                Invalidate();
            }
        }


       
        /// <summary>
        /// 下载状态，下载/更新/打开
        /// </summary>
        public ToolState DownLoaded
        {
            get
            {
                return _downloaded;
            }
            set
            {
                _downloaded = value;
                // The button text is derived from the state; the default branch covers Update.
                Action<ToolState> action = ts =>
                  {
                      switch (ts)
                      {
                          case ToolState.Open:
                              btn_download.Text = "打开";
                              break;
                          case ToolState.DownLoad:
                              btn_download.Text = "下载";
                              break;
                          case ToolState.Link:
                              btn_download.Text = "链接";
                              break;
                          default:
                              btn_download.Text = "更新";
                              break;
                      }
                  };
                // The setter is also reached from the download completion handler, so the text
                // change is marshalled onto the control's UI thread when needed.
                if (btn_download.InvokeRequired)
                {
                    btn_download.Invoke(action, _downloaded);
                }
                else
                {
                    action(_downloaded);
                }
                Invalidate();
            }
        }

        public string Url { get; set; }
        private void btn_download_Click(object sender, EventArgs e)
        {
            string basePath =  Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools");
            string filename = this.ToolName+ ".exe";

            // Checks run as Open, then Link, and anything else (DownLoad or Update) falls through
            // to the download path.
            if (DownLoaded == ToolState.Open)
            {
                string execpath = Path.Combine(basePath, string.Format("{0}.exe",toolname));
                if (File.Exists(execpath))
                {
                    Process client = new Process();
                    client.StartInfo.FileName = execpath;
                    client.StartInfo.Arguments = "";
                    client.Start();
                }
                else
                {
                    MessageBox.Show(string.Format("没找到{0}", toolname));
                }
                return;
            }
            //外链
            if (DownLoaded == ToolState.Link)
            {
                string uri  ="";
                // Absolute http or https addresses are used as they are, while relative ones are
                // appended to Constant.WX_BASE with one leading slash removed. For example, "/a/b"
                // becomes WX_BASE + "a/b".
                if (Url.StartsWith("http"))
                {
                    uri = Url;
                }
                else if (Url.StartsWith("/"))
                {
                    uri = Constant.WX_BASE + Url.Remove(0,1);
                }
                else
                {
                    uri = Constant.WX_BASE + Url;
                }
                Process.Start(uri);
                return;
            }

            // The temporary folder is created on first use; downloads land here first so a
            // half-written file never replaces the installed tool.
            string tempFolder = Path.Combine(basePath, "temp");
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);

            string saveTo = Path.Combine(tempFolder, filename);

            // With an empty Url the click does nothing.
            if (!string.IsNullOrEmpty(Url))
            {
                // The ToolFile goes to DownloadFileAsync as user state, which is how the
                // completion handler finds the save path.
                ToolFile toolfile = new ToolFile(ToolType, Url, saveTo);

                WebClient client = new WebClient();
                client.DownloadFileCompleted += Client_DownloadFileCompleted;
                //工具只通过https下载
                client.DownloadFileAsync(new UriBuilder(Url) { Scheme = Uri.UriSchemeHttps, Port = -1 }.Uri, saveTo, toolfile);

            }
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled download is ignored without any message.
            if (e.Cancelled == false)
            {
                ToolFile toolfile = e.UserState as ToolFile;
                //下载出错时留下的文件不完整，不能替换工具
                if (e.Error == null && File.Exists(toolfile.SavePath))
                {
                    string basePath =  Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools");
                    string filename =  this.ToolName + ".exe";

                    FileInfo fileInfo = new FileInfo(toolfile.SavePath);
                    // The old executable is deleted and then overwritten by the copy.
                    try
                    {
                        //删除目标文件
                        if (File.Exists(Path.Combine(basePath, filename)))
                            File.Delete(Path.Combine(basePath, filename));
                        //拷贝目标文件
                        fileInfo.CopyTo(Path.Combine(basePath, filename),true);
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        //工具正在运行时文件被占用
                        MessageBox.Show(string.Format("{0}更新失败：{1}", toolname, ex.Message));
                        // On failure the temporary file and the current state are left unchanged,
                        // so the user can retry.
                        return;
                    }
                    //文件拷贝完成后删除下载的文件
                    File.Delete(toolfile.SavePath);
                    // Going through the property setter updates the button text.
                    DownLoaded = ToolState.Open;//本地下载或更新完成

                    //获取工具版本
                    FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Path.Combine(basePath, filename));

                    // FileVersion can be null when the executable carries no version resource; the
                    // callback still receives it.
                    if (fileVersion != null)
                    {
                        //更新主程序最近使用的菜单
                        toolUpdated?.Invoke(ToolType, fileVersion.FileVersion);
                    }


                }
                else
                {
                    // A failed download only writes to the console, and the button keeps its
                    // previous state.
                    Console.WriteLine("下载失败!!!");
                }

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout for a fixed 521×61 row; the label texts and the button text set here are
        /// overwritten once the properties are assigned.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbe_icon = new System.Windows.Forms.Label();
            this.lbe_memo = new System.Windows.Forms.Label();
            this.lbe_name = new System.Windows.Forms.Label();
            this.lbe_space = new System.Windows.Forms.Label();
            this.btn_download = new ButtonEx();
            this.SuspendLayout();
            // 
            // lbe_icon
            // 
            this.lbe_icon.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lbe_icon.Image = Properties.Resources.pict;
            this.lbe_icon.Location = new System.Drawing.Point(5, 3);
            this.lbe_icon.Name = "lbe_icon";
            this.lbe_icon.Size = new System.Drawing.Size(62, 55);
            this.lbe_icon.TabIndex = 6;
            // 
            // lbe_memo
            // 
            this.lbe_memo.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lbe_memo.AutoSize = true;
            this.lbe_memo.Location = new System.Drawing.Point(93, 38);
            this.lbe_memo.Name = "lbe_memo";
            this.lbe_memo.Size = new System.Drawing.Size(137, 12);
            this.lbe_memo.TabIndex = 5;
            this.lbe_memo.Text = "提供关键词主图下载功能";
            // 
            // lbe_name
            // 
            this.lbe_name.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lbe_name.AutoSize = true;
            this.lbe_name.Font = new System.Drawing.Font("宋体", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbe_name.Location = new System.Drawing.Point(93, 11);
            this.lbe_name.Name = "lbe_name";
            this.lbe_name.Size = new System.Drawing.Size(82, 14);
            this.lbe_name.TabIndex = 4;
            this.lbe_name.Text = "车图下载器";
            // 
            // lbe_space
            // 
            this.lbe_space.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lbe_space.AutoSize = true;
            this.lbe_space.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbe_space.Location = new System.Drawing.Point(343, 25);
            this.lbe_space.Name = "lbe_space";
            this.lbe_space.Size = new System.Drawing.Size(35, 12);
            this.lbe_space.TabIndex = 8;
            this.lbe_space.Text = "0.00K";
            // 
            // btn_download
            // 
            this.btn_download.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btn_download.Location = new System.Drawing.Point(438, 16);
            this.btn_download.Name = "btn_download";
            this.btn_download.Size = new System.Drawing.Size(75, 31);
            this.btn_download.TabIndex = 7;
            this.btn_download.Text = "下载";
            this.btn_download.UseVisualStyleBackColor = true;
            this.btn_download.Click += new System.EventHandler(this.btn_download_Click);
            // 
            // ToolItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbe_space);
            this.Controls.Add(this.btn_download);
            this.Controls.Add(this.lbe_icon);
            this.Controls.Add(this.lbe_memo);
            this.Controls.Add(this.lbe_name);
            this.Name = "ToolItem";
            this.Size = new System.Drawing.Size(521, 61);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
