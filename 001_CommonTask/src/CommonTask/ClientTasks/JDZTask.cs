/*
 * Pulls a batch of sub-tasks from the task server, collects product page data for each one, and
 * posts the result to the finish endpoint. GetTask stores the batch in BaseTask, and ExcuteTask
 * then walks it, so GetTask must run first. Alibaba-origin tasks read the 1688 mobile offer page,
 * upload every image found to JD picture space on thread-pool workers limited by a shared
 * three-slot semaphore, and post the map from old to new URLs. Other tasks fetch the Taobao H5
 * detail JSONP with retries and post the raw reply.
 */
using CommonTask.Model;
using CommonTask.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace CommonTask.ClientTasks
{
    public class JDZTask : BaseTaskExcutor<TaskDetail>, ITaskManager
    {
        protected WebUtils webUtils;
        /// <summary>
        /// Format string with two {0} slots; doTask fills both with the task's item id.
        /// </summary>
        private string h5api_tb;

        public JDZTask()
            : base()
        {
            // These endpoints live on the base class, so GetTask and every finish post use them.
            GetTaskApi = "http://task.example/clientSpider/getSubTask?version=1.2.0.6";
            FinishTaskApi = "http://task.example/clientSpider/finishSubTask?version=1.2.0.6";

            webUtils = new WebUtils();
            h5api_tb = @"http://h5api.m.taobao.com/h5/mtop.taobao.detail.getdetail/6.0/?jsv=2.4.8&appKey=YOUR_H5_APP_KEY&sign=YOUR_H5_SIGN&api=mtop.taobao.detail.getdetail&v=6.0&ttid=2016%40taobao_h5_2.0.0&isSec=0&ecode=0&AntiFlood=true&AntiCreep=true&H5Request=true&type=jsonp&dataType=jsonp&callback=mtopjsonp1&data=%7B%22exParams%22%3A%22%7B%5C%22id%5C%22%3A%5C%22{0}%5C%22%2C%5C%22sid%5C%22%3A%5C%22YOUR_SID%5C%22%2C%5C%22abtest%5C%22%3A%5C%229%5C%22%2C%5C%22rn%5C%22%3A%5C%22YOUR_RN%5C%22%2C%5C%22qq-pf-to%5C%22%3A%5C%22pcqq.temporaryc2c%5C%22%7D%22%2C%22itemNumId%22%3A%22{0}%22%7D";

        }

        /// <summary>
        /// BaseTask changes only when a valid batch arrives; a failed request, a failure reply or a
        /// non-ok payload keeps the previous batch, and all exceptions are swallowed.
        /// </summary>
        public void GetTask()
        {
            try
            {
                var result = webUtils.DoGet(GetTaskApi);
                // The prefix test rejects the server's failure reply before any JSON parsing.
                if (string.IsNullOrEmpty(result) || result.StartsWith("{\"success\":false"))
                {
                    return;
                }
                var taskData = JsonConvert.DeserializeObject<TaskData<TaskDetail>>(result);
                if (taskData != null && taskData.isok && taskData.res != null)
                {
                    BaseTask = taskData;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Posts the given form fields as they are; the reply is ignored.
        /// </summary>
        public void FinishTask(IDictionary<string, string> param)
        {
            webUtils.DoPost(FinishTaskApi, param);
        }

        /// <summary>
        /// Tasks run one after another, and doTask catches its own exceptions, so one failed task
        /// does not stop the rest.
        /// </summary>
        public void ExcuteTask()
        {
            if (BaseTask?.res?.Count > 0)
            {
                foreach (var task in BaseTask.res)
                {
                    doTask(task);
                }
            }
        }

        private void do1688Task(TaskDetail task)
        {
            Console.WriteLine("1688");
            try
            {
                var t1688Url = string.Format("http://m.1688.com/offer/{0}.html", task.url);
                var wapData = webUtils.DoGet(t1688Url);
                // Captures the object literal assigned to window.wingxViewData[0] up to the
                // closing script tag; because the group is [^<]*, a '<' inside the data stops the
                // match.
                var varDataMatches = Regex.Matches(wapData, @"window\.wingxViewData\[0\]=({[^<]*)</script>");
                if (varDataMatches.Count > 0)
                {
                    // A missing detailUrl or imageList key throws here, and the outer catch logs
                    // the task as failed.
                    var varData = JObject.Parse(varDataMatches[0].Groups[1].Value);
                    var detailUrl = varData["detailUrl"].ToString();
                    var imageList = (JArray)varData["imageList"];
                    List<string> imageUrls = new List<string>();
                    foreach (var item in imageList)
                    {
                        // The same originalImageURI may appear more than once, and it is kept only
                        // once.
                        if (!imageUrls.Contains(item["originalImageURI"].ToString()))
                        {
                            imageUrls.Add(item["originalImageURI"].ToString());
                        }
                    }
                    var descHtml = webUtils.DoGet(detailUrl);

                    if (!string.IsNullOrEmpty(descHtml))
                    {
                        var m = Regex.Matches(descHtml, @"(http|https)://(\w+\.){2}\w+.*?\.(jpg|png)");
                        if (m.Count > 0)
                        {
                            for (int i = 0; i < m.Count; i++)
                            {
                                if (!imageUrls.Contains(m[i].Value))
                                {
                                    imageUrls.Add(m[i].Value);
                                }
                            }
                        }
                    }
                    //图片上传到京东
                    JObject imgUrlMap = new JObject();
                    // lockObj guards both imgUrlMap and finished, which all upload workers share.
                    object lockObj = new object();

                    int finished = 0;
                    foreach (var img in imageUrls)
                    {
                        // Each image is queued as its own work item, with its URL passed in as the
                        // state object.
                        ThreadPool.QueueUserWorkItem((imgObj) =>
                        {
                            // sema_upload is static, so at most three uploads run at once across
                            // all JDZTask instances.
                            sema_upload.WaitOne();
                            try
                            {
                                var base64Img = PictureUtils.Image2Base64(PictureUtils.copyImage(WebUtils.HttpGetImage(imgObj.ToString())));
                                var reply = uploadJdPic(task.token, base64Img, "");
                                if (!string.IsNullOrEmpty(reply))
                                {
                                    // The lazy group stops at the quote that closes the URL, so
                                    // fields after it stay out.
                                    var urlMatch = Regex.Match(reply, "\"picture_url\":\"(.*?)\"");
                                    if (urlMatch.Success)
                                    {
                                        var newUrl = urlMatch.Groups[1].Value;
                                        lock (lockObj)
                                        {
                                            // Keys are unique because imageUrls holds no
                                            // duplicates, so Add does not meet an existing key.
                                            imgUrlMap.Add(imgObj.ToString(), newUrl);
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                // Every worker counts itself as finished here, even after an
                                // exception, so the wait loop below can end.
                                lock (lockObj)
                                {
                                    finished++;
                                }
                                sema_upload.Release();
                            }
                        }, img);
                    }

                    // Polls once a second until every worker has finished; with an empty image
                    // list it does not wait at all.
                    while (imgUrlMap.Count < imageUrls.Count && finished < imageUrls.Count)
                    {
                        Thread.Sleep(1000);
                    }

                    var picMapJson = imgUrlMap.ToString();
                    var postData = new Dictionary<string, string>();
                    postData["subId"] = task.subTaskId;
                    postData["taskId"] = task.subTaskId;
                    postData["numIid"] = task.url;
                    postData["wapData"] = wapData;
                    postData["descData"] = "";
                    postData["wirelessData"] = "";
                    postData["picMapJson"] = picMapJson;
                    Console.WriteLine("subId" + task.subTaskId);
                    Console.WriteLine("wapData:" + wapData.Length);
                    Console.WriteLine("picMapJson:" + imgUrlMap.Count);
                    webUtils.DoPost(FinishTaskApi, postData);

                    // Pauses five seconds when fewer than 25 images were mapped.
                    if (imgUrlMap.Count < 25)
                    {
                        Thread.Sleep(5000);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("任务{0}失败", task.subTaskId);
                Console.WriteLine(e);
            }
        }
        /// <summary>
        /// 上传图片到京东
        /// </summary>
        /// <returns>返回json字符串</returns>
        public string uploadJdPic(string token, string base64Pic, string picName = "")
        {
            // Local time in the format the JD router expects for its timestamp field.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string url = "https://api.jd.com/routerjson";
            //api url
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {

                dict["v"] = "2.0";
                dict["method"] = "jingdong.imgzone.picture.upload";
                dict["app_key"] = "YOUR_JD_APP_KEY";
                dict["access_token"] = token;
                // The JSON is built by string joining; picName is inserted as given, and this
                // method is only called here with an empty name.
                string param_json = "{\"image_data\":\"" + base64Pic + "\",\"picture_cate_id\":\"\",\"picture_name\":\"" + picName + "\"}";
                // The whole parameter JSON is URL-encoded as UTF-8 before it goes into the form.
                dict["360buy_param_json"] = HttpUtility.UrlEncode(param_json, Encoding.UTF8);
                dict["timestamp"] = timestamp;
                dict["sign"] = "YOUR_JD_SIGN";
                // Returns the router's raw reply, and any exception turns into an empty string,
                // which the caller treats as no upload.
                return webUtils.DoPost(url, dict);
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Starts with three free slots out of a maximum of three.
        /// </summary>
        private static Semaphore sema_upload = new Semaphore(3, 3);
        private void doTask(TaskDetail task)
        {
            try
            {
                if (task.originType == OriginType.Alibaba)
                {
                    do1688Task(task);
                    return;
                }

                // task.url is used as the numeric item id in both slots of the template.
                var api = string.Format(h5api_tb, task.url);
                var wapData = "";
                // Up to three tries; a good reply starts with the mtopjsonp1 callback name set in
                // the URL, and after failed tries 0, 1 and 2 it waits 10, 25 and 40 seconds.
                for (int i = 0; i < 3; i++)
                {
                    wapData = webUtils.DoGet(api);
                    if (wapData != null && wapData.StartsWith("mtopjsonp1"))
                    {
                        break;
                    }
                    Thread.Sleep(10000 + 15000 * i);
                }

                // After three bad replies the task is dropped with no finish post, after a further
                // ten-second pause.
                if (string.IsNullOrEmpty(wapData) || !wapData.StartsWith("mtopjsonp1"))
                {
                    Thread.Sleep(10000);
                    return;
                }
                var posts = new Dictionary<string, string>();
                posts["subId"] = task.subTaskId;
                posts["taskId"] = task.subTaskId;
                posts["wapData"] = wapData;
                // Posts the JSONP text with its callback wrapper still on.
                FinishTask(posts);
            }
            catch (Exception e)
            {
                Console.WriteLine("任务{0}失败", task?.subTaskId);
                Console.WriteLine(e);
            }
        }
    }
}
