/*
 * Tests drive JDZTask and JDFormAlibabaTask through one GetTask and ExcuteTask cycle against the
 * queue on the task server, then read what reached that server with Stub.Results, filtered by
 * sub-task id. The first test checks that a batch pulled by one GetTask is still executed after a
 * second GetTask finds nothing. The two offer tests share AssertOfferCopied, which checks that
 * every distinct offer image is mapped to its own uploaded address and that the uploaded
 * description image comes back 750 pixels wide.
 */
using CommonTask.ClientTasks;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.Linq;
using CommonTask.Util;
using Xunit;

namespace Tests
{
    public class JdTaskTests
    {
        [Fact]
        public void PulledBatchIsHeldThroughAFailedPullAndItsItemDetailReported()
        {
            Stub.Queue("task.example", new { subTaskId = "jd-held", taskId = "jd", url = "600001", originType = "TB", token = "t" });
            var jd = new JDZTask();
            jd.GetTask();
            jd.GetTask(); // nothing is queued any more: the server answers success=false
            jd.ExcuteTask();
            // Exactly one result for the sub-task means the held batch ran once and reported once.
            var result = Assert.Single(Stub.Results("task.example", "jd-held"));
            Assert.Equal("finishSubTask", (string)result["api"]);
            Assert.Equal("jd-held", (string)result["taskId"]);
            Assert.StartsWith("mtopjsonp1(", (string)result["wapData"]);
            Assert.Contains("T1_main_01.jpg", (string)result["wapData"]);
        }

        [Fact]
        public void OfferImagesAreUploadedToJdAndMapped()
        {
            AssertOfferCopied(new JDZTask(), "task.example", "jd-offer");
        }

        [Fact]
        public void JDFormAlibabaTaskCopiesOffersOnItsOwnEndpoints()
        {
            AssertOfferCopied(new JDFormAlibabaTask(), "tasks.example", "ali-offer");
            // The same sub-task id has no result on task.example, so this executor posts only to
            // tasks.example.
            Assert.Empty(Stub.Results("task.example", "ali-offer"));
        }

        /// <summary>
        /// The parameter is typed JDZTask, so JDFormAlibabaTask can be passed only because it
        /// derives from it.
        /// </summary>
        static void AssertOfferCopied(JDZTask executor, string host, string subId)
        {
            Stub.Queue(host, new { subTaskId = subId, taskId = "ali", url = "700001", originType = "Alibaba", token = "jd-token" });
            executor.GetTask();
            executor.ExcuteTask();
            var result = Assert.Single(Stub.Results(host, subId));
            Assert.Equal("700001", (string)result["numIid"]);
            Assert.Contains("wingxViewData", (string)result["wapData"]);
            var map = JObject.Parse((string)result["picMapJson"]);
            // Three distinct images: two gallery images (one listed twice) and one more in the description.
            Assert.Equal(new[] { "cup_01.jpg", "cup_02.jpg", "cup_desc_01.jpg" }, map.Properties().Select(p => p.Name.Substring(p.Name.LastIndexOf('/') + 1)).OrderBy(n => n));
            // Three distinct uploaded addresses for three distinct images: the duplicate gallery
            // entry did not lead to a second, different upload.
            Assert.Equal(3, map.Properties().Select(p => (string)p.Value).Distinct().Count());
            // The uploaded image is fetched back over HTTP, and the using block disposes it.
            using (Image uploaded = WebUtils.HttpGetImage((string)map.Properties().Single(p => p.Name.EndsWith("cup_desc_01.jpg")).Value))
            {
                Assert.Equal(750, uploaded.Width);
            }
        }
    }
}
