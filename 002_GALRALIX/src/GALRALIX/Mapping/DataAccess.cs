/*
 * Maps classes to SQLite tables by reflection and runs every statement through the
 * SQLiteHandle.Instance singleton. The table name is always the class's type name. Writes take
 * their column names from ColumnAttribute on properties and put each value into the SQL text as a
 * quoted literal built by getString. Reads fill a new object per result row by matching column
 * names to public properties, ignoring case. getAllBy and delete append the caller's clause text
 * verbatim after the table name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Data;

namespace GALRALIX.Mapping
{
    /// <summary>
    /// Holds no state; every mapping class shown creates a fresh instance for each call.
    /// </summary>
    class DataAccess
    {
        /// <summary>
        /// 获取列名
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private string getColumnName(PropertyInfo info)
        {
            // Returns the Name of the first ColumnAttribute that is neither ReadOnly nor Ignore.
            // An empty result makes insert and insertall skip the property, so a property without
            // such an attribute is never written.
            string _name = "";
            foreach (object o in info.GetCustomAttributes(false))
            {
                ColumnAttribute c = o as ColumnAttribute;
                if (c != null && !c.ReadOnly && !c.Ignore)
                {
                    _name = c.Name;
                    break;
                }
            }
            return _name;
        }

        /// <summary>
        /// Appends one insert statement per item and sends them all as a single text to
        /// executeNonQuery, which runs them in one transaction. If any row fails, the whole batch
        /// rolls back and false is returned. An empty list sends empty command text.
        /// </summary>
        public bool insertall<T>(List<T> ts) where T : new()
        {

            StringBuilder sql_all = new StringBuilder();
            foreach (T t in ts)
            {
                // Reflection runs again for every item. For a type with no public properties the
                // method returns false before anything is executed.
                PropertyInfo[] properties = typeof(T).GetProperties();
                if (properties == null || properties.Length == 0)
                    return false;
                StringBuilder columns = new StringBuilder();
                StringBuilder values = new StringBuilder();
                foreach (PropertyInfo info in properties)
                {
                    string name = getColumnName(info);
                    if (!string.IsNullOrEmpty(name))
                    {
                        // A separator goes in only after the first entry, so columns A then B
                        // build "A,B" with no leading comma.
                        if (columns.Length > 0)
                        {
                            columns.Append(",");
                        }
                        if (values.Length > 0)
                        {
                            values.Append(",");
                        }
                        columns.Append(name);
                        // A null value becomes the bare keyword null. Any other value is quoted
                        // after getString, e.g. O'Brien is written as 'O''Brien'.
                        if (info.GetValue(t, null) != null)
                        {
                            values.Append("'" + getString(info.GetValue(t, null)) + "'");
                        }
                        else
                        {
                            values.Append("null");
                        }
                    }
                }
                sql_all.Append("insert into ");
                // The table name is the CLR type name, e.g. User gives "insert into User (...)".
                // SQLite matches identifiers case-insensitively, so this reaches the USER table.
                sql_all.Append(typeof(T).Name);
                sql_all.Append(" (");
                sql_all.Append(columns.ToString());
                sql_all.Append(") values (");
                sql_all.Append(values.ToString());
                sql_all.Append(");");
            }
            return SQLiteHandle.Instance.executeNonQuery(sql_all.ToString());
        }

        /// <summary>
        /// object to string慢慢增加
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private string getString(object obj)
        {
            // Only DateTime gets a fixed year-month-day hour:minute:second pattern. Everything
            // else uses its own ToString, with single quotes doubled so the value stays inside the
            // surrounding quotes.
            if (obj.GetType().Equals(typeof(DateTime)))
            {
                return ((DateTime)obj).ToString("yyyy-MM-dd HH:mm:ss");
            }
            return obj.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string escape(string s)
        {
            // Doubles each single quote, the SQL string-literal escape, e.g. it's becomes it''s.
            // Callers add the enclosing quotes themselves, and a null input returns null.
            return s == null ? null : s.Replace("'", "''");
        }

        /// <summary>
        /// 插入一个对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool insert<T>(T item) where T : new()
        {
            // Builds the same column and value lists as insertall, but for one item in one
            // statement.
            StringBuilder sql = new StringBuilder();
            PropertyInfo[] properties = typeof(T).GetProperties();
            if (properties == null || properties.Length == 0)
                return false;
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            foreach (PropertyInfo info in properties)
            {
                string name = getColumnName(info);
                if (!string.IsNullOrEmpty(name))
                {
                    if (columns.Length > 0)
                    {
                        columns.Append(",");
                    }
                    if (values.Length > 0)
                    {
                        values.Append(",");
                    }
                    columns.Append(name);
                    if (info.GetValue(item, null) != null)
                    {
                        values.Append("'" + getString(info.GetValue(item, null)) + "'");
                    }
                    else
                    {
                        values.Append("null");
                    }
                }
            }
            sql.Append("insert into ");
            sql.Append(typeof(T).Name);
            sql.Append(" (");
            sql.Append(columns.ToString());
            sql.Append(") values (");
            sql.Append(values.ToString());
            sql.Append(");");
            return SQLiteHandle.Instance.executeNonQuery(sql.ToString());
        }

        /// <summary>
        /// Runs "select * from &lt;type name&gt;" with the where text appended as given. It may
        /// hold an order by or limit instead of, or after, a filter (UserMapping passes only "
        /// order by userinfo;").
        /// </summary>
        public List<T> getAllBy<T>(string where = "") where T : new()
        {
            List<T> list = new List<T>();
            Type t = typeof(T);
            string tablename = t.Name;
            var sql = string.Format("select * from {0} {1} ", tablename, where);
            DataTable dt = SQLiteHandle.Instance.executeQuery(sql);
            foreach (DataRow dr in dt.Rows)
            {
                T item = new T();
                foreach (DataColumn c in dt.Columns)
                {
                    // Each result column is matched to a public instance property ignoring case,
                    // so VISITTIMESTAMP fills visittimestamp. Columns with no matching property
                    // are skipped. DBNull becomes null, and SetValue does not convert, so the
                    // property type must accept the value SQLite returns.
                    PropertyInfo info = t.GetProperty(c.ColumnName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                    if (info != null && dr[c.ColumnName] != null)
                    {
                        object obj = dr[c.ColumnName];
                        if (obj is DBNull)
                            obj = null;
                        info.SetValue(item, obj, null);
                    }
                }
                list.Add(item);
            }
            return list;
        }
        /// <summary>
        /// Uses the same row-to-object mapping as getAllBy but runs the caller's full SQL. Only the
        /// selected columns are set; other properties keep the values from new T().
        /// </summary>
        public List<T> selectAll<T>(string sql) where T : new()
        {
            List<T> list = new List<T>();
            Type t = typeof(T);
            DataTable dt = SQLiteHandle.Instance.executeQuery(sql);
            foreach (DataRow dr in dt.Rows)
            {
                T item = new T();
                foreach (DataColumn c in dt.Columns)
                {
                    PropertyInfo info = t.GetProperty(c.ColumnName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                    if (info != null && dr[c.ColumnName] != null)
                    {
                        object obj = dr[c.ColumnName];
                        if (obj is DBNull)
                            obj = null;
                        info.SetValue(item, obj, null);
                    }
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Expects the query to alias its result column as counts. SQLite returns integers as
        /// Int64, which is why the value is unboxed as long. No rows gives 0.
        /// </summary>
        public int getCount(string sql)
        {
            DataTable dt = SQLiteHandle.Instance.executeQuery(sql);
            long counts = 0;
            if (dt?.Rows?.Count > 0)
            {
                counts = (long)dt.Rows[0]["counts"];
            }
            return Convert.ToInt32(counts);
        }

        public void delete<T>(string where)
        {
            // "where 1=1" lets the clause be empty, which deletes every row, or start with "and".
            // For example, deleteByTime passes "and visittimestamp < '...'".
            string sql = string.Format("delete from {0} where 1=1 {1};", typeof(T).Name, where);
            SQLiteHandle.Instance.executeNonQuery(sql);
        }

    }
}
