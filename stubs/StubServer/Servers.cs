// Stand-in for the outside servers the program names, all answered from the data files:
// the task servers (tasks.example, task.example, t.task.example), Taobao's h5 item detail
// (h5api.m.taobao.com) and mobile description (hws.m.taobao.com), 1688 offer pages (m.1688.com),
// the image hosts, the TOP gateway's picture space (gw.api.taobao.com) and JD's picture upload
// (api.jd.com).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace StubServer
{
    partial class Servers
    {
        const string TopAppKey = "YOUR_APP_KEY", TopSecret = "YOUR_APP_SECRET", JdAppKey = "YOUR_JD_APP_KEY";
        const string CategoryNotExist = "isv.pictureServiceClient-service-error:CATEGORY_NOTEXIST";

        readonly object locker = new object();
        readonly Dictionary<string, List<JObject>> queues = new Dictionary<string, List<JObject>>();
        readonly Dictionary<string, List<JObject>> results = new Dictionary<string, List<JObject>>();
        readonly Dictionary<string, JObject> items = new Dictionary<string, JObject>();
        readonly Dictionary<string, JObject> offers = new Dictionary<string, JObject>();
        readonly Dictionary<string, string> imageSizes = new Dictionary<string, string>();
        readonly Dictionary<string, byte[]> stored = new Dictionary<string, byte[]>();
        readonly Dictionary<string, List<JObject>> spaces = new Dictionary<string, List<JObject>>();
        long counter = 5000;

        /// <summary>
        /// Reads a data file, or every *.json of a folder: tasks (queued per task host), items,
        /// offers, images (host/path -> "WxH", or "WxH noise" for a large file), tools.
        /// </summary>
        public void Load(string path)
        {
            foreach (var file in Directory.Exists(path) ? Directory.GetFiles(path, "*.json").OrderBy(f => f).ToArray() : new[] { path })
            {
                var data = JObject.Parse(File.ReadAllText(file));
                foreach (var host in (data["tasks"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    Queue(host.Name, host.Value.Children<JObject>());
                }
                Merge(data["items"], items);
                Merge(data["offers"], offers);
                foreach (var p in (data["images"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    imageSizes[p.Name] = p.Value.ToString();
                }
                LoadTools(data);
            }
        }

        static void Merge(JToken token, Dictionary<string, JObject> into)
        {
            foreach (var p in (token as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                into[p.Name] = (JObject)p.Value;
            }
        }

        void Queue(string host, IEnumerable<JObject> tasks)
        {
            lock (locker)
            {
                ListOf(queues, host).AddRange(tasks);
            }
        }

        /// <summary>
        /// The key's list, made empty the first time; callers hold the lock.
        /// </summary>
        static List<JObject> ListOf(Dictionary<string, List<JObject>> lists, string key)
        {
            List<JObject> list;
            if (!lists.TryGetValue(key, out list))
            {
                lists[key] = list = new List<JObject>();
            }
            return list;
        }

        public Response Handle(Request req)
        {
            Console.WriteLine("{0} {1}", req.Method, req.Url);
            if (req.Path.StartsWith("/clientSpider/"))
            {
                return TaskServer(req);
            }
            switch (req.Host)
            {
                case "h5api.m.taobao.com":
                    return ItemDetail(req);
                case "hws.m.taobao.com":
                    return ItemDescription(req);
                case "m.1688.com":
                    return Offer(req);
                case "gw.api.taobao.com":
                    return req.Path == "/router/space" ? Response.Text(new JArray(Space(req.Query["session"])).ToString()) : TopGateway(req);
                case "api.jd.com":
                    return JdRouter(req);
            }
            return Other(req) ?? Image(req.Host + req.Path) ?? Response.Text("not found", "text/plain", 404);
        }

        /// <summary>
        /// getSubTask hands out what is queued for the host once; finishSubTask and newfinishSubTask
        /// record the posted fields, which results lists; addSubTask queues a posted JSON task list.
        /// </summary>
        Response TaskServer(Request req)
        {
            string name = req.Path.Substring("/clientSpider/".Length);
            lock (locker)
            {
                switch (name)
                {
                    case "getSubTask":
                        var queued = ListOf(queues, req.Host);
                        if (queued.Count == 0)
                        {
                            return Response.Text("{\"success\":false}");
                        }
                        var answer = new JObject { ["isok"] = true, ["errorcode"] = 0, ["msg"] = "", ["res"] = new JArray(queued) };
                        queued.Clear();
                        return Response.Text(answer.ToString(Formatting.None));
                    case "finishSubTask":
                    case "newfinishSubTask":
                        var result = new JObject { ["api"] = name, ["time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                        foreach (string key in req.Form)
                        {
                            result[key] = req.Form[key];
                        }
                        ListOf(results, req.Host).Add(result);
                        Console.WriteLine("result {0}: {1}", req.Host, result.ToString(Formatting.None));
                        return Response.Text("{\"success\":true}");
                    case "addSubTask":
                        Queue(req.Host, JArray.Parse(Encoding.UTF8.GetString(req.Body)).Children<JObject>());
                        return Response.Text("{\"success\":true}");
                    case "results":
                        return Response.Text(new JArray(ListOf(results, req.Host)).ToString());
                }
            }
            return Response.Text("{\"success\":false}", status: 404);
        }

        /// <summary>
        /// The h5 detail: the data parameter names itemNumId; the answer is the jsonp callback with
        /// the item's images and sku images, or a failing ret for an unknown item.
        /// </summary>
        Response ItemDetail(Request req)
        {
            string id = JObject.Parse(req.Query["data"] ?? "{}")["itemNumId"]?.ToString() ?? "";
            JObject item;
            JObject detail;
            if (!items.TryGetValue(id, out item))
            {
                detail = new JObject { ["api"] = "mtop.taobao.detail.getdetail", ["v"] = "6.0", ["ret"] = new JArray("FAIL_SYS_ITEM_NOT_EXIST::宝贝不存在"), ["data"] = new JObject() };
            }
            else
            {
                var values = new JArray((item["sku"] ?? new JArray()).Select((s, i) => new JObject { ["vid"] = (1000 + i).ToString(), ["name"] = "颜色" + (i + 1), ["image"] = s }));
                detail = new JObject
                {
                    ["api"] = "mtop.taobao.detail.getdetail",
                    ["v"] = "6.0",
                    ["ret"] = new JArray("SUCCESS::调用成功"),
                    ["data"] = new JObject
                    {
                        ["item"] = new JObject { ["itemId"] = id, ["title"] = item["title"], ["images"] = item["images"] ?? new JArray() },
                        ["skuBase"] = new JObject { ["props"] = new JArray(new JObject { ["pid"] = "1627207", ["name"] = "颜色分类", ["values"] = values }) }
                    }
                };
            }
            return Response.Text(req.Query["callback"] + "(" + detail.ToString(Formatting.None) + ")", "application/javascript;charset=UTF-8");
        }

        /// <summary>
        /// The mobile description: pcDescContent is the HTML of the item's descImages, and
        /// wdescContent.pages its wireless pages.
        /// </summary>
        Response ItemDescription(Request req)
        {
            JObject item;
            items.TryGetValue(req.Query["id"] ?? "", out item);
            var desc = new JObject
            {
                ["pcDescContent"] = Html(item?["descImages"]),
                ["wdescContent"] = new JObject { ["pages"] = item?["pages"] ?? new JArray() }
            };
            return Response.Text(desc.ToString(Formatting.None));
        }

        static string Html(JToken images)
        {
            return string.Concat((images ?? new JArray()).Select(i => string.Format("<p><img src=\"{0}\" /></p>", i)));
        }

        /// <summary>
        /// 1688: offer/ID.html carries the offer's data as a script assignment; offer/desc/ID.html is
        /// its description page.
        /// </summary>
        Response Offer(Request req)
        {
            var page = System.Text.RegularExpressions.Regex.Match(req.Path, @"^/offer/(desc/)?(\d+)\.html$");
            JObject offer;
            if (!page.Success || !offers.TryGetValue(page.Groups[2].Value, out offer))
            {
                return Response.Text("<html><body>offer not found</body></html>", "text/html;charset=UTF-8", 404);
            }
            string id = page.Groups[2].Value;
            if (page.Groups[1].Success)
            {
                return Response.Text("<html><body>" + Html(offer["descImages"]) + "</body></html>", "text/html;charset=UTF-8");
            }
            var view = new JObject
            {
                ["offerId"] = id,
                ["subject"] = offer["title"],
                ["detailUrl"] = "http://m.1688.com/offer/desc/" + id + ".html",
                ["imageList"] = new JArray((offer["images"] ?? new JArray()).Select(i => new JObject { ["originalImageURI"] = i }))
            };
            return Response.Text("<html><head><title>" + offer["title"] + "</title></head><body><script>window.wingxViewData=window.wingxViewData||{};window.wingxViewData[0]="
                + view.ToString(Formatting.None) + "</script></body></html>", "text/html;charset=UTF-8");
        }

        /// <summary>
        /// TOP: checks app_key and sign, then answers the picture space calls of the session.
        /// </summary>
        Response TopGateway(Request req)
        {
            var f = req.Form;
            if (f["app_key"] != TopAppKey)
            {
                return TopError(29, "Invalid app Key");
            }
            var sign = new StringBuilder(TopSecret);
            foreach (var key in f.AllKeys.Where(k => k != "sign" && !string.IsNullOrEmpty(f[k])).OrderBy(k => k, StringComparer.Ordinal))
            {
                sign.Append(key).Append(f[key]);
            }
            sign.Append(TopSecret);
            // Only the MD5 form of the signature is checked and sign_method is ignored, unlike the
            // TOP gateway, which also accepts HMAC signatures.
            if (f["sign"] != Md5(Encoding.UTF8.GetBytes(sign.ToString())).ToUpperInvariant())
            {
                return TopError(25, "Invalid signature");
            }
            // Any non-empty session is accepted and gets its own picture space, unlike the TOP
            // gateway, which rejects sessions it did not issue.
            if (string.IsNullOrEmpty(f["session"]))
            {
                return TopError(27, "Invalid session");
            }
            lock (locker)
            {
                var space = Space(f["session"]);
                switch (f["method"])
                {
                    case "taobao.picture.category.get":
                        long parent;
                        var found = space.Where(c => !long.TryParse(f["parent_id"], out parent) || parent < 0 || (long)c["parent_id"] == parent)
                            .Select(c => new JObject { ["picture_category_id"] = c["picture_category_id"], ["picture_category_name"] = c["picture_category_name"], ["parent_id"] = c["parent_id"], ["type"] = f["type"] });
                        return TopAnswer("picture_category_get_response", new JObject { ["picture_categories"] = new JObject { ["picture_category"] = new JArray(found) } });
                    case "taobao.picture.category.add":
                        var category = new JObject { ["picture_category_id"] = ++counter, ["picture_category_name"] = f["picture_category_name"], ["parent_id"] = long.Parse(f["parent_id"] ?? "0"), ["pictures"] = new JArray() };
                        space.Add(category);
                        return TopAnswer("picture_category_add_response", new JObject { ["picture_category"] = new JObject { ["picture_category_id"] = category["picture_category_id"], ["picture_category_name"] = category["picture_category_name"] } });
                    case "taobao.picture.upload":
                        var into = space.FirstOrDefault(c => c["picture_category_id"].ToString() == f["picture_category_id"]);
                        if (into == null)
                        {
                            return TopError(15, "Remote service error", CategoryNotExist, "分类不存在");
                        }
                        byte[] img;
                        if (!req.Files.TryGetValue("img", out img) || !IsImage(img))
                        {
                            return TopError(40, "Missing required arguments:img");
                        }
                        string owner = Md5(Encoding.UTF8.GetBytes(f["session"])).Substring(0, 10);
                        string path = string.Format("img.alicdn.com/imgextra/i{0}/{1}/O1CN01{2:D8}_!!{1}.jpg", counter % 4 + 1, owner, ++counter);
                        stored[path] = img;
                        var picture = new JObject { ["picture_id"] = counter, ["picture_category_id"] = into["picture_category_id"], ["picture_path"] = "https://" + path, ["title"] = f["title"], ["sizes"] = img.Length };
                        ((JArray)into["pictures"]).Add(picture);
                        return TopAnswer("picture_upload_response", new JObject { ["picture"] = picture });
                }
            }
            return TopError(22, "Invalid method");
        }

        /// <summary>
        /// A session's picture space: its categories, each with the pictures uploaded into it.
        /// </summary>
        List<JObject> Space(string session)
        {
            lock (locker)
            {
                return ListOf(spaces, session ?? "");
            }
        }

        static Response TopAnswer(string name, JObject content)
        {
            return Response.Text(new JObject { [name] = content }.ToString(Formatting.None));
        }

        static Response TopError(int code, string msg, string subCode = null, string subMsg = null)
        {
            var error = new JObject { ["code"] = code, ["msg"] = msg };
            if (subCode != null)
            {
                error["sub_code"] = subCode;
                error["sub_msg"] = subMsg;
            }
            return Response.Text(new JObject { ["error_response"] = error }.ToString(Formatting.None));
        }

        /// <summary>
        /// JD: jingdong.imgzone.picture.upload stores the base64 image of 360buy_param_json (sent
        /// URL-encoded inside the form) and answers its new picture_url, then its picture_id.
        /// </summary>
        Response JdRouter(Request req)
        {
            var f = req.Form;
            // No sign parameter is checked here, unlike JD's open API, which requires a signed
            // request.
            if (f["method"] != "jingdong.imgzone.picture.upload" || f["app_key"] != JdAppKey || string.IsNullOrEmpty(f["access_token"]))
            {
                return Response.Text("{\"error_response\":{\"code\":\"19\",\"zh_desc\":\"参数错误\"}}");
            }
            var param = JObject.Parse(HttpUtility.UrlDecode(f["360buy_param_json"] ?? "{}", Encoding.UTF8));
            byte[] img;
            try
            {
                img = Convert.FromBase64String(param["image_data"]?.ToString() ?? "");
            }
            catch (FormatException)
            {
                img = new byte[0];
            }
            if (!IsImage(img))
            {
                return Response.Text("{\"jingdong_imgzone_picture_upload_responce\":{\"code\":\"1\",\"desc\":\"image_data error\"}}");
            }
            lock (locker)
            {
                string path = string.Format("img10.360buyimg.com/imgzone/jfs/t1/{0}/{1}.jpg", ++counter, Md5(img).Substring(0, 16));
                stored[path] = img;
                return Response.Text(string.Format("{{\"jingdong_imgzone_picture_upload_responce\":{{\"code\":\"0\",\"picture_url\":\"https://{1}\",\"picture_id\":\"{0}\"}}}}", counter, path));
            }
        }

        /// <summary>
        /// Every image of the data is drawn at its given size, in the format of its extension; a
        /// "noise" image is a PNG that is large on disk. Uploaded images are served back as stored.
        /// </summary>
        Response Image(string key)
        {
            byte[] data;
            string size;
            lock (locker)
            {
                if (!stored.TryGetValue(key, out data) && imageSizes.TryGetValue(key, out size))
                {
                    stored[key] = data = Draw(key, size);
                }
            }
            return data == null ? null : new Response { ContentType = "image/" + (key.EndsWith(".png") ? "png" : key.EndsWith(".gif") ? "gif" : "jpeg"), Body = data };
        }

        static byte[] Draw(string key, string size)
        {
            var wh = size.Split(' ')[0].Split('x').Select(int.Parse).ToArray();
            bool noise = size.EndsWith("noise");
            var random = new Random(key.GetHashCode());
            using (var bmp = new Bitmap(wh[0], wh[1]))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                    g.FillEllipse(Brushes.White, wh[0] / 4, wh[1] / 4, wh[0] / 2, wh[1] / 2);
                }
                if (noise)
                {
                    var bits = bmp.LockBits(new Rectangle(0, 0, wh[0], wh[1]), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                    var pixels = new byte[bits.Stride * wh[1]];
                    System.Runtime.InteropServices.Marshal.Copy(bits.Scan0, pixels, 0, pixels.Length);
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        pixels[i] = i % 4 == 3 ? (byte)255 : (byte)Math.Min(255, pixels[i] / 2 + random.Next(24));
                    }
                    System.Runtime.InteropServices.Marshal.Copy(pixels, 0, bits.Scan0, pixels.Length);
                    bmp.UnlockBits(bits);
                }
                bmp.Save(ms, noise || key.EndsWith(".png") ? ImageFormat.Png : key.EndsWith(".gif") ? ImageFormat.Gif : ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        static bool IsImage(byte[] data)
        {
            try
            {
                using (var img = System.Drawing.Image.FromStream(new MemoryStream(data)))
                {
                    return img.Width > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
            }
        }
    }
}
