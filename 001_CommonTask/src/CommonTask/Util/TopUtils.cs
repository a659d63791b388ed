using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CommonTask.Util
{
    public static class TopUtils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 当前时间的毫秒数(自1970-01-01 UTC)
        /// </summary>
        public static long GetCurrentTimeMillis()
        {
            return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// TOP签名: secret + 按名称排序的非空参数名和值 + secret 的MD5，大写十六进制
        /// </summary>
        public static string SignTopRequest(IDictionary<string, string> parameters, string secret)
        {
            StringBuilder query = new StringBuilder(secret);
            foreach (var kv in parameters.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                if (!string.IsNullOrEmpty(kv.Key) && !string.IsNullOrEmpty(kv.Value))
                {
                    query.Append(kv.Key).Append(kv.Value);
                }
            }
            query.Append(secret);
            using (MD5 md5 = MD5.Create())
            {
                byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(query.ToString()));
                return string.Concat(bytes.Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// 异常写入程序目录下的日志文件
        /// </summary>
        public static void WriteLog(Exception e)
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "topsdk.log");
                File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, e, Environment.NewLine));
            }
            catch (Exception)
            {
                Console.WriteLine(e);
            }
        }
    }
}
