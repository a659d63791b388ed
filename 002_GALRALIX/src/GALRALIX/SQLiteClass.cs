/*
 * ColumnAttribute names the column that DataAccess writes a property to. SQLiteHandle is a lazily
 * created singleton around one connection to database.db in the application base directory, and it
 * creates the four tables on first access. Every operation takes the shared locker_sql lock, opens
 * the connection, runs, and closes it. Errors are printed to the console and reported as false or
 * an empty DataTable.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Data;
using GALRALIX.Mapping;

namespace GALRALIX
{
    class ColumnAttribute : System.Attribute
    {
        string _name;
        bool _ignore;
        bool _readOnly;
        public ColumnAttribute(string name)
        {
            this._name = name;
        }

        /// <summary>
        /// Chains to the one-argument constructor to set Name. A call with only a name binds to
        /// that constructor, so both flags stay false.
        /// </summary>
        public ColumnAttribute(string name, bool ignore = false, bool readOnly = false) : this(name)
        {
            this._ignore = ignore;
            this._readOnly = readOnly;
        }

        /// <summary>
        /// Used only by inserts; reads match columns to property names, not to this value.
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }
        }
        /// <summary>
        /// 是否忽略，为true时将无视Name并忽略此Attribute的映射
        /// </summary>
        public bool Ignore
        {
            get
            {
                return this._ignore;
            }
        }
        /// <summary>
        /// When true, DataAccess leaves the property out of inserts just as with Ignore. Reads
        /// still fill it.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return this._readOnly;
            }
        }

    }
    /// <summary>
    /// SQLite数据库处理类
    /// </summary>
    class SQLiteHandle
    {
        private string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database.db");//数据库名称，并且保存在输出目录
        private SQLiteConnection conn;
        private static object locker = new object();
        private static object locker_sql = new object();
        private static SQLiteHandle _instance = null;
        public static SQLiteHandle Instance
        {
            get
            {
                // C# lock is reentrant, so the executeNonQuery call inside this block takes
                // locker_sql again on the same thread without blocking.
                lock (locker_sql)
                {
                    if (_instance == null)
                    {
                        _instance = new SQLiteHandle();
                        // IF NOT EXISTS leaves existing tables and data untouched on later starts.
                        // VISITOR is keyed by MD5 and USER by USERNAME, so inserting an existing
                        // key fails.
                        string sql = @"
CREATE TABLE IF NOT EXISTS VISITOR(
MD5 VARCHAR(32),VISITTIME TEXT,VISITTIMESTAMP VARCHAR(13), PRESEKEYWORD VARCHAR(30), SRCGRPNAME VARCHAR(20),
TITLE VARCHAR(50), ITEMID VARCHAR(15), CITYNAME VARCHAR(20), OID INTEGER, WANGWANG VARCHAR(15), IP VARCHAR(15),
DEVICE INTEGER,PICTURL VARCHAR(80),RESERVEPRICE REAL, STATUS VARCHAR(1), CREATETIME DATETIME DEFAULT(DATETIME('NOW', 'LOCALTIME')),PRIMARY KEY (MD5));

CREATE TABLE IF NOT EXISTS LOG(
LOGTYPE VARCHAR(10), LOGLEV INTEGER, MSG VARCHAR(50), OCCURTIME DATETIME, 
CREATETIME DATETIME DEFAULT(DATETIME('NOW', 'LOCALTIME')));

CREATE TABLE IF NOT EXISTS USER(
USERNAME VARCHAR(25) PRIMARY KEY, PASSWORD VARCHAR(25), USERINFO VARCHAR(20));

CREATE TABLE IF NOT EXISTS WINDOWINITINFO(
REFRESHSTYLE INTEGER, REFRESHRATE INTEGER, ISAUTOWORK BOOL);";
                        _instance.executeNonQuery(sql);
                    }
                    return _instance;
                }
            }
        }

        private SQLiteHandle()
        {
            // The connection is only constructed here. Each operation below opens it and closes it
            // again.
            conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;Max Pool Size=10;Password=YOUR_DB_PASSWORD", path));
        }

        public DataTable  executeQuery(string sql)
        {
            DataTable dt = new DataTable();
            // The query runs only if the connection was not already open. A failure leaves dt
            // empty or partly filled and is only printed.
            lock (locker_sql)
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();

                    try
                    {
                        SQLiteCommand cmd = conn.CreateCommand();
                        cmd.CommandText = sql;
                        SQLiteDataAdapter adpt = new SQLiteDataAdapter(cmd);
                        adpt.Fill(dt);

                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
                // Closing after every call returns the connection to the pool set up in the
                // connection string.
                conn.Close();
            }
            return dt;
        }

        public bool  executeNonQuery(string sql)
        {
            bool r = true;
            lock (locker_sql)
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                    // The transaction covers the whole text, so multi-statement batches from
                    // insertall and UpdateStatus commit or roll back together. Any row count of 0
                    // or more counts as success.
                    SQLiteTransaction transaction = conn.BeginTransaction();
                    try
                    {
                        r = new SQLiteCommand(sql, conn).ExecuteNonQuery() >= 0;
                        transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        r = false;
                        transaction.Rollback();
                        Console.WriteLine(e.Message);
                    }
                }
                conn.Close();
            }
            return r;
        }

        public bool clear()
        {
            bool r = true;
            lock (locker_sql)
            {
                // VACUUM runs without a transaction because SQLite does not allow it inside one.
                // It rebuilds the database file.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                    try
                    {
                        SQLiteCommand cmd = new SQLiteCommand(conn);
                        cmd.CommandText = "VACUUM";
                        r = cmd.ExecuteNonQuery() >= 0;
                    }
                    catch (Exception e)
                    {
                        r = false;
                        Console.WriteLine(e.Message);
                    }
                }
                conn.Close();
            }
            return r;
        }

    }
}
