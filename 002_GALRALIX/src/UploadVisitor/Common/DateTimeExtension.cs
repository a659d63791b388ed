using System;

namespace UploadVisitor.Common
{
    public static class DateTimeExtension
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 13位毫秒时间戳(自1970-01-01 UTC)
        /// </summary>
        public static long ToTimeStampMs(this DateTime dt)
        {
            return (long)(dt.ToUniversalTime() - Epoch).TotalMilliseconds;
        }
    }
}
