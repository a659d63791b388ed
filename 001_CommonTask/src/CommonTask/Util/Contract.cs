namespace CommonTask.Util
{
    /// <summary>
    /// A file-like content item. It is checked, named and typed, and has a known byte length,
    /// before its bytes are written to a stream.
    /// </summary>
    internal interface Contract
    {

        ///**
        //	 * 合法化
        //	 * 
        //	 * @return true 合法的Content
        //	 */
        bool IsValid();

        ///**
        //	 * 返回要显示的名称
        //	 * 
        //	 * @return
        //	 */
        string GetFileName();

        /**
             * 返回MIME类型
             * 
             * @return
             */
        string GetMimeType();

        /**
             * the length of the data (byte)
             * 
             * @return
             */
        long GetFileLength();

        /**
             * 写入到output
             * 
             * 
             * @throws IOException
             */
        void Write(System.IO.Stream output);

    }
}
