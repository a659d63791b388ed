/*
 * Reads item summaries (itemId, title, wangwang, reservePrice, pictUrl) from the Visitor table
 * into ItemInfo objects, newest VISITTIMESTAMP first. Each filter is added only when its argument
 * is set, and limit caps the row count only when positive.
 */
using System.Collections.Generic;
using System.Linq;
using UploadVisitor.Common;
using UploadVisitor.Model;
namespace GALRALIX.Mapping
{
    class ItemInfoMapping
    {
        public static List<ItemInfo> queryVisitorByTimeStamp(string timestamp,string wangwang = "",int device = 0,int limit =0)
        {
            string where = "where 1 =1";

            if (!string.IsNullOrEmpty(timestamp))
            {
                where += string.Format(" and visittimestamp > '{0}' ", DataAccess.escape(timestamp));
            }
            if (!string.IsNullOrEmpty(wangwang))
            {
                where += string.Format(" and wangwang = '{0}'", DataAccess.escape(wangwang));
            }
            // The status filter (null or '0') is added only together with a nonzero device.
            // VisitorMapping always adds it.
            if (device != 0)
            {
                where += string.Format(" and device = '{0}' and (status is null or status = '0')", device);
            }
            string sql = string.Format("select itemId, title, wangwang, reservePrice, pictUrl from Visitor {0} order by VISITTIMESTAMP desc", where);
            if (limit > 0)
            {
                sql += string.Format(" limit {0}", limit);
            }
            DataAccess da = new DataAccess();
            List<ItemInfo> list = da.selectAll<ItemInfo>(sql);
            return list;
        }
    }
}
