namespace UploadVisitor
{
    public static class Constant
    {
        /// <summary>
        /// 相对链接的前缀
        /// </summary>
        public const string WX_BASE = "http://pc.toolvendor.example/";
    }
}
