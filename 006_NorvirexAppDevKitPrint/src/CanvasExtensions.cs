using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Norvirex.AppDevKit.Print
{
    static class CanvasExtensions
    {
        /// <summary>
        /// Save Canvas as Image
        /// </summary>
        /// <param name="canvas">Source Canvas</param>
        /// <param name="file">Destination File</param>
        /// <param name="encoder">Encoder required if using image file, the you use like: new PngBitmapEncoder();</param>
        public static void ToImage(this Canvas canvas, FileInfo file, BitmapEncoder encoder = null)
        {
            // Forces layout so an unshown canvas renders. Width and Height must be set, and they
            // are truncated to whole pixels at 96 DPI.
            var size = new Size(canvas.Width, canvas.Height);
            canvas.Measure(size);
            canvas.Arrange(new Rect(size));

            var renderBitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            renderBitmap.Render(canvas);

            // FileMode.Create overwrites an existing file. PNG is used when no encoder is given.
            // An encoder instance holds frames and should not be reused.
            using (var writeStream = file.Open(FileMode.Create))
            {
                encoder = (encoder != null) ? encoder : new PngBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                encoder.Save(writeStream);
            }
        }
    }
}
