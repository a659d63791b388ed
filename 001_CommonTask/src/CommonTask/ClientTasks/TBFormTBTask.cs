/*
 * Copies product listings into a Taobao seller's picture space and reports the rewritten listing
 * data. GetTask loads a batch into BaseTask, but only when MagickUtils reports its library
 * present; ExcuteTask then runs doTask for each sub-task and deletes the tbtemp folder after each
 * one. Alibaba tasks post the raw 1688 mobile page. Other tasks fetch and unwrap the H5 detail
 * JSONP, parse it with DataAnalyze, and hand it to doTzgTask, which uploads the images through
 * Upload and uploadPicture and swaps each old image URL for the new one before posting. Upload
 * keeps the picture category on the task, finding or creating it by name when none is set.
 */
using CommonTask.Model;
using CommonTask.Util;
using FastJSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Top.Api;
using Top.Api.Domain;
using Top.Api.Request;
using Top.Api.Response;

namespace CommonTask.ClientTasks
{
    public class TBFormTBTask : BaseTaskExcutor<TzgTaskInfo>, ITaskManager
    {
        protected WebUtils webUtils;
        private string h5api_tb;
        /// <summary>
        /// Name of the picture category looked up or created when a task has no CategoryId.
        /// </summary>
        private string defaultName = "淘掌柜复制宝贝素材";
        /// <summary>
        /// TOP REST gateway used for picture upload and for category lookup and creation.
        /// </summary>
        private string apiurl = "http://gw.api.taobao.com/router/rest";
        public TBFormTBTask()
            : base()
        {
            GetTaskApi = "http://t.task.example/clientSpider/getSubTask?version=1.2.0.7";
            FinishTaskApi = "http://t.task.example/clientSpider/newfinishSubTask?version=1.2.0.7";

            webUtils = new WebUtils();
            h5api_tb = @"http://h5api.m.taobao.com/h5/mtop.taobao.detail.getdetail/6.0/?jsv=2.4.8&appKey=YOUR_H5_APP_KEY&sign=YOUR_H5_SIGN&api=mtop.taobao.detail.getdetail&v=6.0&ttid=2016%40taobao_h5_2.0.0&isSec=0&ecode=0&AntiFlood=true&AntiCreep=true&H5Request=true&type=jsonp&dataType=jsonp&callback=mtopjsonp1&data=%7B%22exParams%22%3A%22%7B%5C%22id%5C%22%3A%5C%22{0}%5C%22%2C%5C%22sid%5C%22%3A%5C%22YOUR_SID%5C%22%2C%5C%22abtest%5C%22%3A%5C%229%5C%22%2C%5C%22rn%5C%22%3A%5C%22YOUR_RN%5C%22%2C%5C%22qq-pf-to%5C%22%3A%5C%22pcqq.temporaryc2c%5C%22%7D%22%2C%22itemNumId%22%3A%22{0}%22%7D";
        }
        public void ExcuteTask()
        {
            if (BaseTask?.res?.Count > 0)
            {
                foreach (var task in BaseTask.res)
                {
                    doTask(task);
                    // Same folder Upload writes image files into; it is cleared after every task,
                    // and a failed delete is ignored.
                    var tempPath = Path.Combine(Path.GetTempPath(), "tbtemp");
                    if (Directory.Exists(tempPath))
                    {
                        try
                        {
                            Directory.Delete(tempPath, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        private void doTask(TzgTaskInfo task)
        {
            if (task != null && task.originType == OriginType.Alibaba)
            {
                try
                {
                    Console.WriteLine("任务{0}正在执行...", task.subTaskId);
                    // A non-numeric url is reduced to its offer id, e.g. ".../offer/123456.html"
                    // gives "123456"; with no match it becomes an empty string.
                    if (!StringUtil.IsDigits(task.url))
                    {
                        task.url = Regex.Match(task.url, @"offer/(\d+).*?").Groups[1].Value;
                    }
                    var url = string.Format("http://m.1688.com/offer/{0}.html", task.url);
                    var wapData = webUtils.DoGet(url);
                    var posts = new Dictionary<string, string>();
                    posts["subId"] = task.subTaskId;
                    posts["taskId"] = task.taskId;
                    posts["wapData"] = wapData;
                    webUtils.DoPost(FinishTaskApi, posts);
                    Console.WriteLine("任务{0}完成...", task.subTaskId);
                    // Prints only the first 20 characters as a quick check on the reply.
                    if (wapData.Length > 20)
                        Console.WriteLine(wapData.Substring(0, 20));
                }
                catch (Exception e)
                {
                    Console.WriteLine("任务{0}失败", task.subTaskId);
                    Console.WriteLine(e);
                }
            }
            else
            {
                try
                {
                    if (!StringUtil.IsDigits(task.url))
                    {
                        // Takes the id query parameter, e.g. "item.htm?spm=x&id=5678" gives
                        // "5678"; with no match it becomes an empty string.
                        task.url = Regex.Match(task.url, @"[\?&]id=(\d+)").Groups[1].Value;
                    }
                    var api = string.Format(h5api_tb, task.url);
                    var wapData = "";
                    for (int i = 0; i < 3; i++)
                    {
                        wapData = webUtils.DoGet(api);
                        if (wapData != null && wapData.StartsWith("mtopjsonp1"))
                        {
                            break;
                        }
                        Thread.Sleep(10000 + 15000 * i);
                    }

                    if (string.IsNullOrEmpty(wapData) || !wapData.StartsWith("mtopjsonp1"))
                    {
                        Thread.Sleep(10000);
                        return;
                    }

                    // Cuts off "mtopjsonp1(" and the last character, e.g. "mtopjsonp1({...})"
                    // gives "{...}"; this assumes the reply ends with the closing parenthesis.
                    wapData = wapData.Substring("mtopjsonp1(".Length, wapData.Length - "mtopjsonp1(".Length - 1);

                    DataAnalyze data = new DataAnalyze(task.originType);
                    var sd = data.getData(wapData, task.url);
                    doTzgTask(sd, wapData, task);
                }
                catch (Exception e)
                {
                    Console.WriteLine("任务{0}失败", task?.subTaskId);
                    Console.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Returns the new Gallery, or null when the download fails or an "Image Error" occurs; any
        /// other error is rethrown. A second pass runs only after CATEGORY_NOTEXIST on a category
        /// that was already set on the task.
        /// </summary>
        private Gallery Upload(TzgTaskInfo task, string pic, string type, int saveType)
        {
            var picImg = WebUtils.HttpGetImage(pic);
            if (picImg == null)
            {
                return null;
            }
            // Turns false once this call fills in the category itself, so a missing category is
            // retried at most once, and only when it was set before.
            var canChangeCateId = true;
            for (int i = 0; i < 2; i++)
            {
                try
                {
                    // Type "4" marks wireless-detail images from doTzgTask; this early check only
                    // logs, and the binding check comes after conversion.
                    if (type == "4")
                    {
                        if (picImg.Width < 480 || picImg.Width > 1242 || picImg.Height > 1920)
                        {
                            Console.WriteLine("图片超标");
                        }
                    }

                    var pictureStream = PictureUtils.copyImage(picImg);
                    picImg?.Dispose();
                    // File name is the current milliseconds plus a random number from 0 to 999,
                    // which keeps names distinct within the shared temp folder.
                    var name = string.Format("{0}_{1}", TopUtils.GetCurrentTimeMillis(), new Random().Next(1000));
                    var basedir = Path.GetTempPath() + "\\tbtemp";

                    if (!Directory.Exists(basedir))
                    {
                        Directory.CreateDirectory(basedir);
                    }
                    var filename = string.Format("{0}\\{1}", basedir, name);
                    // With a non-zero saveType (task.needChange) the image goes through GIF and
                    // back to JPG with MagickUtils; otherwise it is saved straight to the .jpg
                    // path.
                    if (saveType != 0)
                    {
                        MagickUtils.Instance.ConvertTo(pictureStream, string.Format("{0}.gif", filename));
                        MagickUtils.Instance.ConvertTo(string.Format("{0}.gif", filename), string.Format("{0}.jpg", filename));
                    }
                    else
                    {
                        pictureStream.Save(string.Format("{0}.jpg", filename));
                    }
                    pictureStream?.Dispose();
                    var explen = PictureUtils.getImageSize(string.Format("{0}.jpg", filename));
                    // Files over 500000 bytes are re-encoded at quality 100, 90, and so on down to
                    // 30, and the first result that fits is kept.
                    if (explen > 500000)
                    {
                        var file = Bitmap.FromFile(string.Format("{0}.jpg", filename));
                        int quality = 100;
                        byte[] newimgbyte = null;
                        for (; quality >= 30; quality -= 10)
                        {
                            var imgdata = PictureUtils.CompressionImage(file, quality);
                            if (imgdata.Length <= 500000)
                            {
                                newimgbyte = imgdata;
                                break;
                            }
                        }
                        file.Dispose();
                        // Once the loop finishes, quality is 20, so no quality setting fit.
                        if (quality < 30)
                        {
                            throw new TaskException("Image Error", "Image too Large: " + explen);
                        }
                        // The compressed bytes overwrite the original file, so the upload below
                        // reads the smaller version.
                        File.WriteAllBytes(string.Format("{0}.jpg", filename), newimgbyte);
                    }
                    // Wireless images must be 480 to 1242 pixels wide and at most 1920 high after
                    // conversion; otherwise the "Image Error" makes Upload return null.
                    if (type == "4")
                    {
                        using (var file = Bitmap.FromFile(string.Format("{0}.jpg", filename)))
                        {
                            if (file.Width < 480 || file.Width > 1242 || file.Height > 1920)
                            {
                                Console.WriteLine("删除");
                                throw new TaskException("Image Error", "Image Error:" + file.Width + "*" + file.Height);
                            }
                        }
                    }
                    // The category found or created here is stored on the task, so later uploads
                    // for the same task reuse it; a lookup result of "0" means no category has
                    // that name.
                    if (string.IsNullOrEmpty(task.CategoryId))
                    {
                        canChangeCateId = false;
                        task.CategoryId = checkExistPath(defaultName, task.token).ToString();
                        if ("0".Equals(task.CategoryId))
                        {
                            task.CategoryId = createPath(defaultName, task.token).ToString();
                        }
                    }
                    return uploadPicture(task, type, string.Format("{0}.jpg", filename), name);
                }
                catch (Exception e)
                {
                    if (e is TaskException taskEx)
                    {
                        if ("isv.pictureServiceClient-service-error:CATEGORY_NOTEXIST".Equals(taskEx.ErrorCode) && canChangeCateId)
                        {
                            // Clearing the id makes the next pass look up or create the default
                            // category.
                            task.CategoryId = "";
                            // The first pass disposed the downloaded image.
                            picImg = WebUtils.HttpGetImage(pic);
                            continue;
                        }
                        // Image errors end the loop and give null, so the caller removes that
                        // image's URL instead of failing the task.
                        if ("Image Error".Equals(taskEx.ErrorCode))
                        {
                            break;
                        }
                        TopUtils.WriteLog(e);
                    }
                    // The error reaches doTzgTask, which stops all further uploads for the task
                    // and reports failure.
                    throw e;
                }
            }
            // Reached only through the break on an "Image Error", since every other pass returns,
            // continues or throws.
            return null;
        }

        /// <summary>
        /// Always posts to FinishTaskApi, even after an error; "success" turns to "false" on the
        /// first exception, and texts already rewritten up to that point are still sent.
        /// </summary>
        private void doTzgTask(SourceData sd, string wapData, TzgTaskInfo task)
        {
            SourceWare ware = new SourceWare();
            ware.gally = new List<Gallery>();
            var posts = new Dictionary<string, string>();
            posts["success"] = "true";
            var wap = new StringBuilder(wapData);
            StringBuilder desc = new StringBuilder();
            StringBuilder wireless = new StringBuilder();
            try
            {
                // When parsing did not succeed, nothing is uploaded: the original page data is
                // posted with empty description and wireless texts and "success" left "true".
                if (sd?.Success == true)
                {
                    desc = new StringBuilder(sd.OtherMassage);
                    wireless = new StringBuilder(sd.WirelessMessage);

                    for (int i = 0; i < sd.TopGallery.Count; i++)
                    {
                        var pic = sd.TopGallery[i].url;
                        var g = Upload(task, pic, "1", task.needChange ? 1 : 0);
                        if (g != null)
                        {
                            ware.gally.Add(g);
                            wap.Replace(sd.TopGallery[i].prefix == "https:" ? pic.Substring(6) : pic, g.url);
                        }
                        else
                        {
                            wap.Replace(sd.TopGallery[i].prefix == "https:" ? pic.Substring(6) : pic, "");
                        }
                        Console.WriteLine(pic + "----------> " + g?.url);
                    }

                    //判断是否是只复制无线端描述
                    if (task.originType != OriginType.TB || !task.OnlyWlDesc)
                    {
                        for (int i = 0; i < sd.DetailGallery.Count; i++)
                        {
                            var pic = sd.DetailGallery[i].url;
                            var g = Upload(task, pic, "2", task.needChange ? 1 : 0);
                            if (g != null)
                            {
                                ware.gally.Add(g);
                                desc.Replace(sd.DetailGallery[i].prefix == "https:" ? pic.Substring(6) : pic, g.url);
                            }
                            else
                            {
                                desc.Replace(sd.DetailGallery[i].prefix == "https:" ? pic.Substring(6) : pic, "");
                            }
                            Console.WriteLine(pic + "----------> " + g?.url);
                        }
                    }

                    // Wireless images are handled only for Taobao tasks and are not added to
                    // ware.gally.
                    if (task.originType == OriginType.TB)
                    {
                        for (int i = 0; i < sd.DetailGallery_wx.Count; i++)
                        {
                            var pic = sd.DetailGallery_wx[i].url;
                            var g = Upload(task, pic, "4", task.needChange ? 1 : 0);
                            if (g != null)
                            {
                                wireless.Replace(sd.DetailGallery_wx[i].prefix == "https:" ? pic.Substring(6) : pic, g.url);
                            }
                            else
                            {
                                wireless.Replace(sd.DetailGallery_wx[i].prefix == "https:" ? pic.Substring(6) : pic, "");
                            }
                            Console.WriteLine(pic + "----------> " + g?.url);
                        }
                    }

                    // SKU images are matched by original_url exactly as given, with no prefix
                    // trimming.
                    for (int i = 0; i < sd.skuImage.Count; i++)
                    {
                        var pic = sd.skuImage[i].original_url;

                        var g = Upload(task, pic, "3", task.needChange ? 1 : 0);
                        if (g != null)
                        {
                            ware.gally.Add(g);
                            wap.Replace(pic, g.url);
                        }
                        else
                        {
                            wap.Replace(pic, "");
                        }
                    }
                }
            }
            catch (TaskException e)
            {
                posts["success"] = "false";
                posts["msg"] = e.ErrorMsg;
            }
            catch (Exception e)
            {
                posts["success"] = "false";
                posts["msg"] = e.Message;
            }
            // Removes quoted "<img>…</img>" entries whose inside is at most 50 characters, with a
            // trailing comma, e.g. the "\"<img></img>\"," left behind when an upload failed.
            string patternWx = "\"<img>.{0,50}?</img>\",?";
            posts["subId"] = task.subTaskId;
            posts["taskId"] = task.taskId;
            posts["wapData"] = Regex.Replace(wap.ToString(), patternWx, "");
            posts["descData"] = Regex.Replace(desc.ToString(), patternWx, "");
            posts["wirelessData"] = Regex.Replace(wireless.ToString(), patternWx, "");
            posts["publisher"] = task.publisher;
            posts["numIid"] = task.url;
            // The server always gets a msg field, empty on success.
            if (!posts.ContainsKey("msg"))
            {
                posts["msg"] = "";
            }
            webUtils.DoPost(FinishTaskApi, posts);
        }

        /// <summary>
        /// Uploads one file to the picture category stored on the task and returns its new path
        /// with the type tag; a non-numeric CategoryId throws a FormatException from long.Parse,
        /// which Upload rethrows.
        /// </summary>
        public Gallery uploadPicture(TzgTaskInfo task, string type, string filepath, string filename)
        {
            Gallery gallery = null;
            var apikey = "YOUR_APP_KEY";
            var secret = "YOUR_APP_SECRET";
            var client = new DefaultTopClient(apiurl, apikey, secret, "json");
            var req = new PictureUploadRequest();
            req.PictureCategoryId = long.Parse(task.CategoryId);
            req.Img = new FileItem(filepath);
            req.ImageInputTitle = filename;
            req.Title = filename;
            req.ClientType = "client:computer";
            req.IsHttps = true;
            var response = client.Execute(req, task.token);
            if (!response.IsError)
            {
                gallery = new Gallery(response.Picture.PicturePath);
                gallery.type = type;
            }
            else
            {
                // The sub error code is kept so that Upload can recognise CATEGORY_NOTEXIST.
                throw new TaskException(response.SubErrCode, response.Body);
            }

            return gallery;
        }

        /// <summary>
        /// Lists the seller's picture categories of type "1" with parent -1 and returns the id of
        /// the last one whose name matches; returns 0 when none matches or the call reports an
        /// error.
        /// </summary>
        private long checkExistPath(string name, string sessionKey)
        {
            long cid = 0;
            //设置应用级参数

            var apikey = "YOUR_APP_KEY";
            var secret = "YOUR_APP_SECRET";
            var client = new DefaultTopClient(apiurl, apikey, secret, "json");
            var req = new PictureCategoryGetRequest();

            //类目类型
            req.Type = "1";
            //父类目ID
            req.ParentId = -1L;
            var response = client.Execute(req, sessionKey);
            Console.WriteLine(response.Body);
            if (!response.IsError)
            {
                var ps = response.PictureCategories;
                ps.ForEach(t =>
                {
                    if (t.PictureCategoryName == name)
                    {
                        cid = t.PictureCategoryId;
                    }
                });
            }
            else
            {
                Console.WriteLine(response.ErrMsg);
            }
            return cid;
        }

        /// <summary>
        /// Creates a category under parent 0 and returns its id, or 0 when the call fails or
        /// throws.
        /// </summary>
        private long createPath(string name, string sessionKey)
        {
            long id = 0;
            try
            {
                //设置应用级参数

                var apikey = "YOUR_APP_KEY";
                var secret = "YOUR_APP_SECRET";
                var client = new DefaultTopClient(apiurl, apikey, secret, "json");
                var req = new PictureCategoryAddRequest();

                req.PictureCategoryName = name;
                //父类目ID
                req.ParentId = 0L;
                var response = client.Execute(req, sessionKey);
                Console.WriteLine(response.Body);
                if (!response.IsError)
                {
                    id = response.PictureCategory.PictureCategoryId;
                }
                else
                {
                    Console.WriteLine(response.ErrMsg);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return id;
        }

        public void FinishTask(IDictionary<string, string> param)
        {
        }

        /// <summary>
        /// Does nothing unless MagickUtils reports its library present, since Upload needs it to
        /// convert images; a failed request becomes an empty result and is reported as a failed
        /// pull.
        /// </summary>
        public void GetTask()
        {
            try
            {
                if (!MagickUtils.Instance.ExistDll)
                {
                    return;
                }

                string result = string.Empty;
                try
                {
                    result = webUtils.DoGet(GetTaskApi);
                }
                catch
                {
                }
                if (string.IsNullOrEmpty(result) || result.StartsWith("{\"success\":false"))
                {
                    Console.WriteLine("拉取任务失败");
                    return;
                }
                Console.WriteLine("获取任务");

                var taskData = JsonConvert.DeserializeObject<TaskData<TzgTaskInfo>>(result);
                if (taskData != null && taskData.isok && taskData.res != null)
                {
                    BaseTask = taskData;
                }
            }
            catch (Exception)
            { }
        }
    }
}
