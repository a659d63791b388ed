using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace CommonTask.Util
{
    /// <summary>
    /// HTTP helper. Requests use the system proxy setting, so under Mono http_proxy applies.
    /// </summary>
    public class WebUtils
    {
        /// <summary>
        /// 请求超时(毫秒)
        /// </summary>
        private const int Timeout = 100000;

        /// <summary>
        /// GET请求，返回响应文本
        /// </summary>
        public string DoGet(string url)
        {
            HttpWebRequest req = GetWebRequest(url, "GET");
            using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
            {
                return GetResponseAsString(rsp);
            }
        }

        /// <summary>
        /// POST请求，字段按UTF-8表单编码
        /// </summary>
        public string DoPost(string url, IDictionary<string, string> parameters)
        {
            HttpWebRequest req = GetWebRequest(url, "POST");
            req.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            byte[] postData = Encoding.UTF8.GetBytes(BuildQuery(parameters));
            using (Stream reqStream = req.GetRequestStream())
            {
                reqStream.Write(postData, 0, postData.Length);
            }
            using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
            {
                return GetResponseAsString(rsp);
            }
        }

        /// <summary>
        /// POST请求，multipart/form-data，文本字段在前，文件字段在后
        /// </summary>
        public string DoPost(string url, IDictionary<string, string> textParams, IDictionary<string, FileItem> fileParams)
        {
            string boundary = "----" + DateTime.Now.Ticks.ToString("x");
            HttpWebRequest req = GetWebRequest(url, "POST");
            req.ContentType = "multipart/form-data;charset=utf-8;boundary=" + boundary;
            using (Stream reqStream = req.GetRequestStream())
            {
                foreach (var kv in textParams)
                {
                    WriteText(reqStream, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\nContent-Type: text/plain\r\n\r\n{2}\r\n", boundary, kv.Key, kv.Value));
                }
                foreach (var kv in fileParams)
                {
                    Contract file = kv.Value;
                    if (!file.IsValid())
                    {
                        throw new ArgumentException("无效的文件: " + kv.Key);
                    }
                    WriteText(reqStream, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n", boundary, kv.Key, file.GetFileName(), file.GetMimeType()));
                    file.Write(reqStream);
                    WriteText(reqStream, "\r\n");
                }
                WriteText(reqStream, "--" + boundary + "--\r\n");
            }
            using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
            {
                return GetResponseAsString(rsp);
            }
        }

        /// <summary>
        /// 下载图片，失败返回null
        /// </summary>
        public static Image HttpGetImage(string url)
        {
            try
            {
                using (var client = new WebClient())
                {
                    // The stream stays open for the image's lifetime, as GDI+ requires.
                    return Image.FromStream(new MemoryStream(client.DownloadData(url)));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private HttpWebRequest GetWebRequest(string url, string method)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            req.KeepAlive = true;
            req.Timeout = Timeout;
            req.UserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64)";
            return req;
        }

        private static string GetResponseAsString(HttpWebResponse rsp)
        {
            Encoding encoding = Encoding.UTF8;
            if (!string.IsNullOrEmpty(rsp.CharacterSet))
            {
                try { encoding = Encoding.GetEncoding(rsp.CharacterSet); } catch (ArgumentException) { }
            }
            using (var reader = new StreamReader(rsp.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd();
            }
        }

        private static string BuildQuery(IDictionary<string, string> parameters)
        {
            StringBuilder postData = new StringBuilder();
            foreach (var kv in parameters)
            {
                if (postData.Length > 0)
                {
                    postData.Append("&");
                }
                postData.Append(kv.Key).Append("=").Append(HttpUtility.UrlEncode(kv.Value ?? "", Encoding.UTF8));
            }
            return postData.ToString();
        }

        private static void WriteText(Stream stream, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }
    }
}
