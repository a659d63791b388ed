/*
 * Reads, bulk-inserts and clears User rows through DataAccess. Reads come back ordered by
 * userinfo.
 */
using System.Collections.Generic;
using UploadVisitor.Common;
using UploadVisitor.Model;
namespace GALRALIX.Mapping
{
    class UserMapping
    {
        /// <summary>
        /// 获取全部用户
        /// </summary>
        /// <returns></returns>
        public static List<User> getAllUsers()
        {
            DataAccess da = new DataAccess();
            // The order by clause goes through getAllBy's where slot unchanged; the trailing
            // semicolon ends the statement.
            List<User> users = da.getAllBy<User>(" order by userinfo;");
            return users;
        }

        /// <summary>
        /// 插入用户信息
        /// </summary>
        /// <param name="users"></param>
        /// <returns></returns>
        public static bool insert(List<User> users)
        {

            DataAccess da = new DataAccess();
            //返回插入状态
            for (int i = 0; i < users.Count; i++)
            {
                // Overwrites each user's userinfo with its list index in two-digit lowercase hex,
                // e.g. index 10 becomes "0a". Ordering by userinfo as text then reproduces list
                // order for up to 256 users; index 256 becomes "100".
                users[i].userinfo = i.ToString("x2");
            }
            return da.insertall<User>(users);
        }

        /// <summary>
        /// 插入账户
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool insert(User user)
        {
            //将记录插入sqlite

            DataAccess da = new DataAccess();
            //返回插入状态
            return da.insertall<User>(new List<User> { user });
        }

        /// <summary>
        /// 删除全部用户
        /// </summary>
        /// <returns></returns>
        public static void deleteAll()
        {
            DataAccess da = new DataAccess();
            // An empty clause produces "delete from User where 1=1;", which removes every user.
            da.delete<User>("");
        }
    }
}
