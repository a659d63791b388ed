using CommonTask.Util;
using System.Drawing;

namespace UploadVisitor.Utils
{
    /// <summary>
    /// HTTP through CommonTask's WebUtils, shared by both parts.
    /// </summary>
    public static class HttpUtils
    {
        public static string HttpGetText(string url)
        {
            return new WebUtils().DoGet(url);
        }

        /// <summary>
        /// The returned Image is disposable and belongs to the caller, which should dispose it, as
        /// the tests do with a using block.
        /// </summary>
        public static Image HttpGetImage(string url)
        {
            return WebUtils.HttpGetImage(url);
        }
    }

    public static class FileUtils
    {
        public static string ReadText(string path)
        {
            return System.IO.File.ReadAllText(path, System.Text.Encoding.UTF8);
        }
    }
}
