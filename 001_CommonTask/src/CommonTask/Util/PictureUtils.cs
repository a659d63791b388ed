using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace CommonTask.Util
{
    public static class PictureUtils
    {
        /// <summary>
        /// 复制图片，保留原格式(内存位图按PNG)，调用方负责保存和释放
        /// </summary>
        public static Image copyImage(Image img)
        {
            var ms = new MemoryStream();
            img.Save(ms, GetFormat(img));
            return Image.FromStream(ms);
        }

        /// <summary>
        /// 图片按原格式编码为Base64
        /// </summary>
        public static string Image2Base64(Image img)
        {
            using (var ms = new MemoryStream())
            {
                img.Save(ms, GetFormat(img));
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// 文件字节数
        /// </summary>
        public static long getImageSize(string path)
        {
            return new FileInfo(path).Length;
        }

        /// <summary>
        /// 按给定质量(0-100)编码为JPEG
        /// </summary>
        public static byte[] CompressionImage(Image img, long quality)
        {
            ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var ps = new EncoderParameters(1))
            using (var ms = new MemoryStream())
            {
                ps.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                img.Save(ms, jpeg, ps);
                return ms.ToArray();
            }
        }

        private static ImageFormat GetFormat(Image img)
        {
            return img.RawFormat.Guid == ImageFormat.MemoryBmp.Guid ? ImageFormat.Png : img.RawFormat;
        }
    }
}
