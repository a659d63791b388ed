using EO.WebBrowser;
using System.Threading;

namespace UploadVisitor.UI
{
    /// <summary>
    /// Hands out web views that are never shown, each with its own id.
    /// </summary>
    public class EOSingleton
    {
        private static readonly EOSingleton instance = new EOSingleton();
        private int lastId;

        public static EOSingleton Instance
        {
            get { return instance; }
        }

        public WebView CreateHideWebView(out int id)
        {
            id = Interlocked.Increment(ref lastId);
            return new WebView();
        }
    }
}
