/*
 * Tests TBFormTBTask against the task server at t.task.example. Run queues one task, runs one
 * GetTask and ExcuteTask cycle, and returns the single result posted for that task's sub-task id.
 * Stub.Space then lists, for the task's token, the picture categories and pictures the item copy
 * left behind. Each test uses its own tokens, so each reads only its own picture space.
 */
using CommonTask.ClientTasks;
using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;

namespace Tests
{
    public class TaobaoTaskTests
    {
        const string Host = "t.task.example";

        static JObject Run(object task)
        {
            Stub.Queue(Host, task);
            var tb = new TBFormTBTask();
            tb.GetTask();
            tb.ExcuteTask();
            // JObject.FromObject reads subTaskId out of the anonymous task object.
            return Assert.Single(Stub.Results(Host, (string)JObject.FromObject(task)["subTaskId"]));
        }

        [Fact]
        public void OfferPageIsPostedForAnOfferUrl()
        {
            // The url is a full offer page link with a query string, not a bare id.
            var result = Run(new { subTaskId = "tb-offer", taskId = "tb", url = "https://detail.1688.com/offer/700001.html?spm=a", originType = "Alibaba", token = "s" });
            Assert.Equal("newfinishSubTask", (string)result["api"]);
            Assert.Equal("tb", (string)result["taskId"]);
            Assert.Contains("cup_01.jpg", (string)result["wapData"]);
        }

        [Fact]
        public void ItemImagesEndInThePictureSpaceAndTheirLinksAreSwapped()
        {
            // needChange and publisher are set here.
            var result = Run(new { subTaskId = "tb-copy", taskId = "tb", url = "https://item.taobao.com/item.htm?spm=a&id=600001", originType = "TB", token = "s-copy", publisher = "p", needChange = true });
            Assert.Equal("true", (string)result["success"]);
            Assert.Equal("600001", (string)result["numIid"]);
            // All uploaded pictures go into one category for this session.
            var category = Assert.Single(Stub.Space("s-copy"));
            var paths = category["pictures"].Select(p => (string)p["picture_path"]).ToArray();
            Assert.Equal(8, paths.Length); // 2 gallery, 2 description, 2 wireless, 2 sku
            // After the swap, none of the three posted texts contains 2200001.
            Assert.DoesNotContain("2200001", (string)result["wapData"]);
            Assert.DoesNotContain("2200001", (string)result["descData"]);
            Assert.DoesNotContain("2200001", (string)result["wirelessData"]);
            // Each uploaded path lands where its source was: 4 in wapData (gallery and sku), 2 in
            // descData, 2 in wirelessData, which gives the 8 counted above.
            Assert.Equal(4, paths.Count(p => ((string)result["wapData"]).Contains(p)));
            Assert.Equal(2, paths.Count(p => ((string)result["descData"]).Contains(p)));
            Assert.Equal(2, paths.Count(p => ((string)result["wirelessData"]).Contains(p)));
            // Text blocks of the wireless description are posted as <txt> elements.
            Assert.Contains("<txt>夏季新款，纯棉面料</txt>", (string)result["wirelessData"]);
        }

        [Fact]
        public void DefaultCategoryIsLookedUpElseCreatedAndAStaleOneResetOnce()
        {
            // The first run creates the default category; the second run, with the same token,
            // reuses it, so the space still holds one category, now with 8 + 8 = 16 pictures.
            Run(new { subTaskId = "tb-create", url = "600001", originType = "TB", token = "s-lookup" });
            Assert.Single(Stub.Space("s-lookup"));
            Run(new { subTaskId = "tb-lookup", url = "600001", originType = "TB", token = "s-lookup" });
            Assert.Equal(16, Assert.Single(Stub.Space("s-lookup"))["pictures"].Count());

            // CategoryId 999999 does not exist in this space; the task still succeeds, and one new
            // category receives the 8 pictures.
            var result = Run(new { subTaskId = "tb-stale", url = "600001", originType = "TB", token = "s-stale", CategoryId = "999999" });
            Assert.Equal("true", (string)result["success"]);
            var created = Assert.Single(Stub.Space("s-stale"));
            Assert.Equal(8, created["pictures"].Count());
        }

        [Fact]
        public void LargeImageIsSqueezedAndWrongSizedWirelessImagesDropped()
        {
            var result = Run(new { subTaskId = "tb-sizes", url = "610001", originType = "TB", token = "s-sizes" });
            Assert.Equal("true", (string)result["success"]);
            var pictures = Assert.Single(Stub.Space("s-sizes"))["pictures"].ToArray();
            Assert.Equal(2, pictures.Length); // the gallery image and the one wireless image of the right size
            // Every stored picture is at most 500000 in size.
            Assert.All(pictures, p => Assert.True((long)p["sizes"] <= 500000));
            // wirelessData is a JSON array with one string per page, and here a single
            // <img>path</img> entry whose path is the second picture.
            var pages = JArray.Parse((string)result["wirelessData"]);
            Assert.Equal((string)pictures[1]["picture_path"], ((string)Assert.Single(pages)).Replace("<img>", "").Replace("</img>", ""));
        }

        [Fact]
        public void FailedUploadAndUnknownItemAreStillReported()
        {
            // An empty token fails the upload, but the result is still posted with success false
            // and the error message.
            var result = Run(new { subTaskId = "tb-fail", url = "600001", originType = "TB", token = "" });
            Assert.Equal("false", (string)result["success"]);
            Assert.Contains("Invalid session", (string)result["msg"]);

            // An unknown item is still reported: wapData carries the error code and the other two
            // fields are empty strings.
            var unknown = Run(new { subTaskId = "tb-unknown", url = "699999", originType = "TB", token = "s" });
            Assert.Contains("FAIL_SYS_ITEM_NOT_EXIST", (string)unknown["wapData"]);
            Assert.Equal("", (string)unknown["descData"]);
            Assert.Equal("", (string)unknown["wirelessData"]);
        }
    }
}
