/*
 * Stores and reads WindowInitInfo settings rows. getInfo returns the first row, or null when the
 * table is empty. insert adds a row without removing existing ones, so a single row holds only if
 * deleteAll runs first.
 */
using UploadVisitor.Common;
using UploadVisitor.Model;
namespace GALRALIX.Mapping
{
    class WindowInitInfoMapping
    {
        public static WindowInitInfo getInfo()
        {
            WindowInitInfo item = null;
            DataAccess da = new DataAccess();
            var items = da.getAllBy<WindowInitInfo>("");
            // Checks for a null or empty result before taking the first row.
            if (items != null && items.Count > 0) item = items[0];
            return item;
        }

        public static bool insert(WindowInitInfo info)
        {
            //将记录插入sqlite
            DataAccess da = new DataAccess();
            return da.insert<WindowInitInfo>(info);
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <returns></returns>
        public static void deleteAll()
        {
            DataAccess da = new DataAccess();
            da.delete<WindowInitInfo>("");
        }
    }
}
