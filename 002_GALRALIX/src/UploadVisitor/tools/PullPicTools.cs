/*
 * handleRequest parses the JSON message for number and keyword and opens a hidden web view on a
 * search page. It waits for the page to load, then scrolls while Wv_BeforeRequestLoad collects
 * matching image URLs. The request handler and the scroll loop share count, imgs and _number, and
 * the loop stops once count reaches _number. Each batch goes out through sendmsg as one JSON
 * string of comma-joined URLs, so the receiving window gets a quoted string rather than an array.
 */
using UploadVisitor.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace UploadVisitor.tools
{
    /// <summary>
    /// Loads a keyword search in a hidden web view and forwards captured image request URLs to the
    /// _toolname window in batches of 20, the rest in one last batch.
    /// </summary>
    class PullPicTools : ATools
    {
        //链接数量
        private int _number = 0;
        //抓取数量
        private int count = 0;
        //抓取是否完成
        private bool completed = false;

        /// <summary>
        /// Taken only while returning the list reference from Imgs.
        /// </summary>
        private object locker = new object();

        private string _toolname = "";

        private string _msg = "";

        private List<string> imgs = new List<string>();

        public List<string> Imgs
        {
            get
            {
                lock (locker)
                {
                    return imgs;
                }
            }
        }

        public PullPicTools(string toolname, string msg)
        {
            _toolname = toolname;
            _msg = msg;
        }

        public override void handleRequest()
        {
            try
            {
                // A fixed notice goes to the target window before the message is parsed, so it is
                // sent even when parsing fails.
                SendString(_toolname, 0, "txmzh");
                JObject objJson = JObject.Parse(_msg);
                // Ten more URLs than requested are collected; for example number 30 sets _number
                // to 40, giving two full batches of 20.
                this._number = Convert.ToInt32(objJson["number"]) + 10;
                // _msg now holds the keyword, which is URL-escaped into the search query below.
                this._msg = objJson["keyword"].ToString();
                if (String.IsNullOrEmpty(_toolname) || String.IsNullOrEmpty(_msg))
                {
                    return;
                }
                //抓取页面放到webBrowser中去，加载连接
                int id = 0;

                EO.WebBrowser.WebView wv = EOSingleton.Instance.CreateHideWebView(out id);
                wv.BeforeRequestLoad += Wv_BeforeRequestLoad;
                wv.LoadCompleted += Wv_LoadCompleted;
                wv.LoadUrl(string.Format("https://ai.m.taobao.com/search.html?q={0}", Uri.EscapeDataString(_msg)));
                //最多等待约16秒页面加载，加载完成则提前结束等待
                for (int i = 0; i <= 15; i++)
                {
                    if (this.completed)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
                //继续滚动页面，直到抓取到_number数量的链接
                {
                    // Scroll steps are capped at four times the larger of _number and 100, each
                    // followed by a 300 ms pause. With _number 40 that is up to 400 steps, about
                    // two minutes.
                    int times = _number > 100 ? _number : 100;
                    for (int i = 0; i < times * 4; i++)
                    {
                        if (count >= _number)
                        {
                            break;
                        }
                        wv.EvalScript("window.scrollBy(0,300);");
                        System.Threading.Thread.Sleep(300);
                    }
                }
                wv.Dispose();
                wv.Close(true);
                //不足20个的剩余链接也要发送
                if (count % 20 != 0)
                {
                    // Example: with 47 URLs the handler has already sent 0 to 20 and 20 to 40, so
                    // this sends 40 to 47.
                    sendmsg(count - count % 20, count);
                }
            }
            catch { }
        }


        private void sendmsg(int begin, int end)
        {
            try
            {
                // A range outside the collected list returns without sending anything.
                if (begin < 0 || end > imgs.Count)
                {
                    return;
                }
                StringBuilder sb = new StringBuilder();

                for (int k = begin; k < end; k++)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(",");
                    }
                    sb.Append(Imgs[k]);
                }
                // The joined text is serialized again, so it arrives quoted and escaped as one
                // JSON string.
                SendString(_toolname, 0, JsonConvert.SerializeObject(sb.ToString()));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void Wv_BeforeRequestLoad(object sender, EO.WebBrowser.BeforeRequestLoadEventArgs e)
        {
            // Only URLs with this prefix count, and none are taken after _number, so count never
            // exceeds _number.
            if (e.Request.Url.StartsWith("https://img.alicdn.com/tfscom") && count < _number)
            {
                Imgs.Add(e.Request.Url);
                count++;
                // Every twentieth URL triggers a send of the last 20, from inside this web view
                // event rather than from handleRequest.
                if (count > 0 && count % 20 == 0)
                {
                    sendmsg(count - 20, count);
                }
            }
        }

        #region   Function 


        private void Wv_LoadCompleted(object sender, EO.WebBrowser.LoadCompletedEventArgs e)
        {
            // Ends the load wait in handleRequest early; nothing resets it, so a second
            // handleRequest on the same instance skips the wait.
            this.completed = true;
        }
        #endregion

    }
}
