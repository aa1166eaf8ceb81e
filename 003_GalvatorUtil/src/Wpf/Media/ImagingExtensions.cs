/*
 * Writes a WPF bitmap to a file as PNG, JPEG or BMP. Each public method creates and configures the
 * matching encoder, then hands it to _SaveBitmapSource. That helper adds the source as the single
 * frame and saves through File.Create, which replaces any existing file.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Galvator.Util.Wpf.Media
{
    public static class ImagingExtensions
    {
        public static void SavePng(this BitmapSource source, string fileName)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Interlace = PngInterlaceOption.Off;

            _SaveBitmapSource(source, fileName, encoder);
        }

        private static void _SaveBitmapSource(BitmapSource source, string fileName, BitmapEncoder encoder)
        {
            encoder.Frames.Add(BitmapFrame.Create(source));

            using (Stream stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        public static void SaveJpeg(this BitmapSource source, string fileName, int quality)
        {
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            // JpegBitmapEncoder accepts quality levels from 1 to 100 and throws outside that
            // range.
            encoder.QualityLevel = quality;

            _SaveBitmapSource(source, fileName, encoder);
        }

        public static void SaveBmp(this BitmapSource source, string fileName)
        {
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();

            _SaveBitmapSource(source, fileName, encoder);
        }
    }


}
