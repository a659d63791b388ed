using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Queues tasks on the stand-in task servers and reads what reached them; requests go through
    /// http_proxy, as the executors' do.
    /// </summary>
    static class Stub
    {
        public static string Get(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(url);
            }
        }

        public static void Queue(string host, params object[] tasks)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.UploadString(string.Format("http://{0}/clientSpider/addSubTask", host), JsonConvert.SerializeObject(tasks));
            }
        }

        public static JObject[] Results(string host, string subId)
        {
            return JArray.Parse(Get(string.Format("http://{0}/clientSpider/results", host))).Children<JObject>()
                .Where(r => (string)r["subId"] == subId).ToArray();
        }

        public static JObject[] Space(string session)
        {
            return JArray.Parse(Get("http://gw.api.taobao.com/router/space?session=" + session)).Children<JObject>().ToArray();
        }
    }
}

namespace Tests
{
    /// <summary>
    /// One UI thread for every test that makes controls: Mono's WinForms posts async completions
    /// to the thread that made the first control, so that thread must keep pumping messages.
    /// </summary>
    static class Ui
    {
        static readonly System.Lazy<System.Windows.Forms.Control> host = new System.Lazy<System.Windows.Forms.Control>(() =>
        {
            System.Windows.Forms.Control control = null;
            var ready = new System.Threading.ManualResetEvent(false);
            var thread = new System.Threading.Thread(() =>
            {
                control = new System.Windows.Forms.Control();
                control.CreateControl();
                ready.Set();
                System.Windows.Forms.Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return control;
        });

        public static T Invoke<T>(System.Func<T> work)
        {
            return (T)host.Value.Invoke(work);
        }
    }
}
