using System;
using System.Drawing;
using System.Xml.Linq;
using Galvator.Util.Imaging;

namespace Galvator.Util.Example
{
    /// <summary>
    /// Makes a photo web-ready: turns it upright, resizes it by the settings and saves it as JPEG.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] rgstrArgs)
        {
            if (rgstrArgs.Length != 3)
            {
                Console.Error.WriteLine("usage: mono Example.exe <input image> <output.jpg> <resize-settings.xml>");
                return 1;
            }

            var irs = ImageResizeSettings.FromXmlElement(XElement.Load(rgstrArgs[2]));
            using (var image = Image.FromFile(rgstrArgs[0]))
            {
                int degRotate;
                bool fFlip;
                image.GetOrientation().GetAdjustment(out degRotate, out fFlip);
                var matrix = ImagingHelpers.GetTransformForAdjustment(degRotate, fFlip, image.Size);

                Console.WriteLine("description: " + image.GetDescription());
                Console.WriteLine("date: " + image.GetDateTime());
                Console.WriteLine("size before: " + image.Size);

                // Resize gives null when nothing changes; the original is saved then.
                var imageOut = image.Resize(irs, matrix) ?? image;
                imageOut.SaveJpeg(rgstrArgs[1], 85);
                Console.WriteLine("size after: " + imageOut.Size);
            }
            return 0;
        }
    }
}
