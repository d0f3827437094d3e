/*
 * Resizes an encoded image to exactly width by height pixels and returns it re-encoded. The whole
 * source is stretched onto the new bitmap, so the aspect ratio is not kept.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Business.Utils
{
    public class UImage
    {
        public byte[] ResizeImage(byte[] buffer, int width, int height)
        {
            using (var input = new MemoryStream(buffer))
            using (var original = Image.FromStream(input))
            using (var resized = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(resized))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(original, 0, 0, width, height);
                }

                using (var output = new MemoryStream())
                {
                    // The output is always JPEG, whatever the input format was, and JPEG has no
                    // alpha channel.
                    resized.Save(output, ImageFormat.Jpeg);
                    return output.ToArray();
                }
            }
        }
    }
}
