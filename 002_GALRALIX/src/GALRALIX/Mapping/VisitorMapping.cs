/*
 * Queries, counts, inserts, deletes and flags rows of the Visitor table. Queries and deletes
 * filter on VISITTIMESTAMP, and updates select rows by md5. UpdateStatus sets status to '1', and
 * queryVisitorByTimeStamp returns only rows whose status is null or '0'. Inserts can run as one
 * batch that succeeds or fails as a whole, or row by row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UploadVisitor.Common;
using UploadVisitor.Model;
namespace GALRALIX.Mapping
{
    class VisitorMapping
    {
        public static List<Visitor> queryVisitorByTimeStamp(string timestamp, string wangwang = "", int device = 0, int limit = 0)
        {
            string where = "where 1=1";
            // VISITTIMESTAMP is declared VARCHAR(13) and compared with a quoted literal, so the
            // comparison is textual. It orders correctly only for digit strings of equal length.
            if (!string.IsNullOrEmpty(timestamp))
            {
                where += string.Format(" and visittimestamp > '{0}' ", DataAccess.escape(timestamp));
            }
            if (!string.IsNullOrEmpty(wangwang))
            {
                where += string.Format(" and wangwang = '{0}'", DataAccess.escape(wangwang));
            }
            // Device is an int formatted inside quotes and compared against the INTEGER DEVICE
            // column.
            if (device != 0)
            {
                where += string.Format(" and device = '{0}'", device);
            }
            where += " and (status is null or status = '0') order by VISITTIMESTAMP desc ";//先不推送已推送过的
            if (limit > 0)
            {
                where += string.Format(" limit {0}", limit);
            }
            DataAccess da = new DataAccess();
            return da.getAllBy<Visitor>(where);
        }

        public static int getCount(string timestamp, string wangwang, int device)
        {
            // With no timestamp, the count starts at today's midnight, converted with
            // ToTimeStampMs.
            if (string.IsNullOrEmpty(timestamp))
            {
                //默认获取当天的宝贝浏览数量
                //设定为当天的0点
                timestamp = DateTime.Today.ToTimeStampMs().ToString();
            }
            // The column alias counts is the name DataAccess.getCount reads.
            string sql = string.Format("select count(1) as counts from Visitor where device = '{0}' and wangwang = '{1}' and visittimestamp > '{2}'",
               device, DataAccess.escape(wangwang), DataAccess.escape(timestamp));
            DataAccess da = new DataAccess();
            return da.getCount(sql);
        }

        public static bool insert(Visitor v)
        {
            List<Visitor> list = new List<Visitor>();
            list.Add(v);
            DataAccess da = new DataAccess();
            // Wraps the single visitor in a list so it goes through insertall.
            return da.insertall(list);
        }

        public static bool insertAll(List<Visitor> vs)
        {
            DataAccess da = new DataAccess();
            return da.insertall(vs);
        }

        /// <summary>
        /// 逐条插入,因为批量插入可能会失败
        /// </summary>
        /// <param name="vs"></param>
        /// <returns></returns>
        public static int insertOneByOne(List<Visitor> vs)
        {
            // Each insert runs in its own transaction, so a failing row (for example an MD5
            // already stored, MD5 being the primary key) does not stop the rest. Five visitors
            // with one duplicate return 4.
            int i = 0;
            foreach (var v in vs)
            {
                if (insert(v))
                {
                    i = i + 1;
                }
            }
            return i;
        }

        /// <summary>
        /// 删除指定时间之前的
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static void deleteByTime(string timestamp)
        {
            // The leading "and" follows the "where 1=1" that delete puts in front.
            string where = string.Format("and visittimestamp < '{0}'", DataAccess.escape(timestamp));
            DataAccess da = new DataAccess();
            da.delete<Visitor>(where);
        }

        public static void AddColumn(string column, string type = "")
        {
            // The column name is placed in single quotes, and type is appended raw. An empty type
            // adds a column with no declared type.
            string sql = string.Format("ALTER TABLE VISITOR ADD '{0}' {1}", DataAccess.escape(column), type);
            SQLiteHandle.Instance.executeNonQuery(sql);
        }

        /// <summary>
        /// 更新status的值
        /// </summary>
        /// <param name="md5s"></param>
        public static void UpdateStatus(List<string> md5s)
        {
            // Builds one update per md5 into a single batch, committed or rolled back together.
            // Afterwards VACUUM runs through clear, even for an empty list.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < md5s.Count; i++)
            {
                sb.Append(string.Format("update visitor set status = '1' where md5 = '{0}';", DataAccess.escape(md5s[i])));
            }
            SQLiteHandle.Instance.executeNonQuery(sb.ToString());
            //是否清除碎片
            SQLiteHandle.Instance.clear();
        }
    }
}
