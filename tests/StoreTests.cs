/*
 * Tests the SQLite mapping classes against database.db beside the executable: VisitorMapping for
 * visit rows keyed by MD5, UserMapping for saved logins and WindowInitInfoMapping for window
 * settings. Each test empties its table first. The visitor test is one sequence in which every
 * step relies on the rows left by the steps before it.
 */
using GALRALIX;
using GALRALIX.Mapping;
using System;
using System.IO;
using System.Linq;
using System.Text;
using UploadVisitor.Common;
using UploadVisitor.Model;
using Xunit;

namespace Tests
{
    public class StoreTests
    {
        /// <summary>
        /// Every field is derived from the MD5, so assertions can check a row by its letter; the
        /// apostrophe in Title tests that quoting survives a round trip.
        /// </summary>
        static Visitor Visit(string md5, DateTime time, string wangwang = "shop", long device = 1, double price = 9.9)
        {
            return new Visitor { Md5 = md5, VisitTimeStamp = time.ToTimeStampMs().ToString(), Wangwang = wangwang, Device = device, ItemId = "i" + md5, Title = "t'" + md5, ReservePrice = price, PictUrl = "p" + md5 };
        }

        static string[] Md5s(System.Collections.Generic.IEnumerable<Visitor> vs)
        {
            return vs.Select(v => v.Md5).ToArray();
        }

        [Fact]
        public void VisitorsAreStoredQueriedCountedMarkedAndDeleted()
        {
            // A cutoff two days ahead removes every visit stamped before it, which here means all
            // existing rows.
            VisitorMapping.deleteByTime(DateTime.Now.AddDays(2).ToTimeStampMs().ToString());
            var now = DateTime.Now;
            // Rows: a yesterday, b three minutes ago, c two minutes ago on device 2.
            Assert.True(VisitorMapping.insertAll(new[] { Visit("a", now.AddDays(-1)), Visit("b", now.AddMinutes(-3)), Visit("c", now.AddMinutes(-2), device: 2) }.ToList()));
            // A duplicate MD5 loses the whole batch at once, and only its own row one by one.
            Assert.False(VisitorMapping.insertAll(new[] { Visit("d", now), Visit("a", now) }.ToList()));
            // The second call returns 2: d, dropped with the failed batch above, and e are
            // inserted; b is refused, so it keeps its time of three minutes ago.
            Assert.Equal(2, VisitorMapping.insertOneByOne(new[] { Visit("d", now.AddMinutes(-1), "other"), Visit("b", now), Visit("e", now) }.ToList()));

            // An empty timestamp returns every unsent row, newest first: e (now), d (-1 min), c
            // (-2), b (-3), a (-1 day).
            Assert.Equal(new[] { "e", "d", "c", "b", "a" }, Md5s(VisitorMapping.queryVisitorByTimeStamp("")));
            // A cutoff of 2.5 minutes ago keeps only later visits, so b at -3 minutes and a are
            // left out.
            Assert.Equal(new[] { "e", "d", "c" }, Md5s(VisitorMapping.queryVisitorByTimeStamp(now.AddMinutes(-2.5).ToTimeStampMs().ToString())));
            Assert.Equal(new[] { "d" }, Md5s(VisitorMapping.queryVisitorByTimeStamp("", "other")));
            Assert.Equal(new[] { "c" }, Md5s(VisitorMapping.queryVisitorByTimeStamp("", device: 2)));
            // The limit takes the two newest rows.
            Assert.Equal(new[] { "e", "d" }, Md5s(VisitorMapping.queryVisitorByTimeStamp("", limit: 2)));
            var c = VisitorMapping.queryVisitorByTimeStamp("", device: 2).Single();
            Assert.Equal("t'c", c.Title);
            Assert.Equal(9.9, c.ReservePrice);
            // Visit never sets CreateTime, yet it comes back with today's date.
            Assert.Equal(DateTime.Today, c.CreateTime.Value.Date);

            // Today's count leaves yesterday's visit out, and counts sent visits too.
            Assert.Equal(2, VisitorMapping.getCount("", "shop", 1));
            // Marking b and e as sent hides them from the query that follows.
            VisitorMapping.UpdateStatus(new[] { "b", "e" }.ToList());
            Assert.Equal(new[] { "d", "c", "a" }, Md5s(VisitorMapping.queryVisitorByTimeStamp("")));
            // The two are b and e, the only shop visits on device 1 today (a is yesterday's, c is
            // on device 2, d belongs to "other").
            Assert.Equal(2, VisitorMapping.getCount("", "shop", 1));

            // Only a is left: b and e are sent, c is on device 2, d belongs to another shop, and
            // yesterday's row still counts here.
            var items = ItemInfoMapping.queryVisitorByTimeStamp("", "shop", 1);
            Assert.Equal(new[] { "ia" }, items.Select(i => i.ItemId).ToArray());
            Assert.Equal("pa", items[0].PictUrl);

            // Removes a, the only visit older than one hour.
            VisitorMapping.deleteByTime(now.AddHours(-1).ToTimeStampMs().ToString());
            Assert.Equal(new[] { "d", "c" }, Md5s(VisitorMapping.queryVisitorByTimeStamp("")));

            // Ticks make the column name new on each run, so the column cannot already exist in
            // the same file.
            string column = "EXTRA" + DateTime.Now.Ticks;
            VisitorMapping.AddColumn(column, "TEXT");
            Assert.True(SQLiteHandle.Instance.executeQuery("select * from VISITOR").Columns.Contains(column));

            // The file beside the executable is encrypted, not plain SQLite.
            var head = new byte[16];
            using (var file = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database.db")))
            {
                // A file shorter than 16 bytes leaves trailing zeros in the buffer, which still
                // differ from the header.
                file.Read(head, 0, 16);
            }
            Assert.NotEqual("SQLite format 3\0", Encoding.ASCII.GetString(head));
        }

        [Fact]
        public void UsersComeBackInTheirSavedOrder()
        {
            UserMapping.deleteAll();
            Assert.True(UserMapping.insert(new[] { "zed", "amy", "kim" }.Select(n => new User { Username = n, Password = "p" + n }).ToList()));
            var users = UserMapping.getAllUsers();
            // The names are out of alphabetical order, so a sort by name would fail this check.
            Assert.Equal(new[] { "zed", "amy", "kim" }, users.Select(u => u.Username).ToArray());
            Assert.Equal("pamy", users[1].Password);
            UserMapping.deleteAll();
            Assert.Empty(UserMapping.getAllUsers());
        }

        [Fact]
        public void WindowSettingsAreInsertedReadAndDeleted()
        {
            WindowInitInfoMapping.deleteAll();
            Assert.True(WindowInitInfoMapping.insert(new WindowInitInfo { RefreshStyle = 2, RefreshRate = 30, IsAutoWork = true }));
            var info = WindowInitInfoMapping.getInfo();
            // The integers come back as long values, hence 2L and 30L.
            Assert.Equal(2L, info.RefreshStyle);
            Assert.Equal(30L, info.RefreshRate);
            Assert.True(info.IsAutoWork);
            WindowInitInfoMapping.deleteAll();
            // With no row stored, getInfo gives null.
            Assert.Null(WindowInitInfoMapping.getInfo());
        }
    }
}
