using System.IO;

namespace CommonTask.Util
{
    /// <summary>
    /// 上传的本地文件
    /// </summary>
    public class FileItem : Contract
    {
        private readonly FileInfo fileInfo;

        public FileItem(string filePath)
        {
            fileInfo = new FileInfo(filePath);
        }

        public bool IsValid()
        {
            return fileInfo.Exists;
        }

        public string GetFileName()
        {
            return fileInfo.Name;
        }

        public string GetMimeType()
        {
            switch (fileInfo.Extension.ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".bmp":
                    return "image/bmp";
                default:
                    return "application/octet-stream";
            }
        }

        public long GetFileLength()
        {
            return fileInfo.Length;
        }

        public void Write(Stream output)
        {
            using (var input = fileInfo.OpenRead())
            {
                input.CopyTo(output);
            }
        }
    }
}
