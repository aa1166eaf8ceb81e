/*
 * Exercises the imaging helpers with xUnit: colour tables, resize settings and their XML form, the
 * Resize extension with its cropping, padding and null result, orientation correction, EXIF
 * metadata reads, and loading and saving files. Most tests draw small in-memory bitmaps with known
 * colours and check single pixels of the output, so expected values follow straight from the
 * geometry. The orientation theory passes each orientation through GetAdjustment,
 * GetTransformForAdjustment and Resize in that order, the same order the example program uses.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Galvator.Util.Imaging;
using Xunit;

namespace Galvator.Util.Tests
{
    public class ImagingTests
    {
        // 20x10, red on the left half and blue on the right.
        private static Bitmap _TwoColourBitmap()
        {
            var bmp = new Bitmap(20, 10);
            using (var gfx = Graphics.FromImage(bmp))
            {
                // Clear paints the whole 20x10 red first, then the fill repaints columns 10 to 19
                // blue.
                gfx.Clear(Color.Red);
                gfx.FillRectangle(Brushes.Blue, 10, 0, 10, 10);
            }
            return bmp;
        }

        private static void _AssertColour(Color clrExpected, Image image, int x, int y)
        {
            // Argb integers are compared because Color equality also weighs whether a colour is a
            // named one, so Color.Red would not equal the unnamed colour that GetPixel returns.
            Assert.Equal(clrExpected.ToArgb(), ((Bitmap)image).GetPixel(x, y).ToArgb());
        }

        [Fact]
        public void ColorTablesGoRoundTheHueCircle()
        {
            // 1530 equals six runs of 255 steps round the hue circle, which fits red at entry 0
            // and yellow at entry 255.
            Assert.Equal(1530, ColorTable.Rainbow.Count);
            // MutedRainbow is counted through LINQ's Count(), and its entry 255 is the same yellow
            // hue at 128 rather than 255.
            Assert.Equal(1530, ColorTable.MutedRainbow.Count());
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), ColorTable.Rainbow[0].ToArgb());
            Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), ColorTable.Rainbow[255].ToArgb());
            Assert.Equal(Color.FromArgb(128, 128, 0).ToArgb(), ColorTable.MutedRainbow[255].ToArgb());
        }

        [Fact]
        public void ResizeSettingsSizeTheOutputBox()
        {
            var irs = new ImageResizeSettings(800, 800) { PreserveAspect = true };
            // 1000x750 scaled by 800/1000 = 0.8 gives 800x600, which fits inside the 800x800 box.
            Assert.Equal(new Size(800, 600), irs.DrawnSizeForSettings(new Size(1000, 750)));

            var irsSwap = new ImageResizeSettings(800, 600) { PreserveAspect = true, MaySwap = true };
            // With MaySwap the 800x600 box turns to 600x800 for the portrait 300x400 source, which
            // then doubles to fill it.
            Assert.Equal(new Size(600, 800), irsSwap.DrawnSizeForSettings(new Size(300, 400)));

            var irsWidth = new ImageResizeSettings(800, 100) { PreserveAspect = true, UseHeight = false };
            // With UseHeight off, only the width binds: 0.8 times 750 gives a height of 600, even
            // though the box is only 100 high.
            Assert.Equal(new Size(800, 600), irsWidth.DrawnSizeForSettings(new Size(1000, 750)));

            // Preserving aspect needs both box sides, so setting it on a box with zero height
            // throws.
            Assert.Throws<InvalidOperationException>(() => new ImageResizeSettings(800, 0).PreserveAspect = true);
        }

        [Fact]
        public void ResizeSettingsRoundTripThroughXml()
        {
            var irs = new ImageResizeSettings(640, 480) { PreserveAspect = true, UseWidth = false, MaySwap = true, HighQuality = true };
            var irsRead = ImageResizeSettings.FromXmlElement(XElement.Parse(irs.ToXmlElement().ToString()));
            // UseHeight was left unset here, yet it reads true after the round trip, along with
            // the flags that were set.
            Assert.Equal(new Size(640, 480), irsRead.OutputSize);
            Assert.True(irsRead.PreserveAspect && irsRead.UseHeight && irsRead.MaySwap && irsRead.HighQuality);
            Assert.False(irsRead.UseWidth);
        }

        [Fact]
        public void ResizeScalesCropsAndReturnsNullWhenNothingChanges()
        {
            using (var bmp = _TwoColourBitmap())
            {
                // Halving 20x10 to 10x5 keeps red in columns 0 to 4 and blue in columns 5 to 9.
                using (var image = bmp.Resize(new ImageResizeSettings(10, 5)))
                {
                    Assert.Equal(new Size(10, 5), image.Size);
                    _AssertColour(Color.Red, image, 2, 2);
                    _AssertColour(Color.Blue, image, 7, 2);
                }
                // The source rectangle crops out the blue right half and the identity matrix
                // leaves it unturned, so the whole 10x10 result is blue.
                using (var image = bmp.Resize(new ImageResizeSettings(10, 10), new Rectangle(10, 0, 10, 10), new System.Drawing.Drawing2D.Matrix()))
                {
                    Assert.Equal(new Size(10, 10), image.Size);
                    _AssertColour(Color.Blue, image, 5, 5);
                }
                // The box matches the source size and no transform is given, so Resize makes no
                // new image and returns null.
                Assert.Null(bmp.Resize(new ImageResizeSettings(20, 10)));

                // A GIF loads with an indexed palette, which Graphics can't draw on.
                var stream = new MemoryStream();
                bmp.Save(stream, ImageFormat.Gif);
                using (var gif = Image.FromStream(stream))
                using (var image = gif.Resize(new ImageResizeSettings(10, 5)))
                {
                    // The expected colours come from the decoded GIF rather than from Color.Red
                    // and Color.Blue, so the check does not depend on how the palette stored them.
                    _AssertColour(((Bitmap)gif).GetPixel(0, 0), image, 2, 2);
                    _AssertColour(((Bitmap)gif).GetPixel(19, 0), image, 7, 2);
                }
            }
        }

        [Fact]
        public void ResizeBoxedWithAspectCentresAndPadsUnlessTrimmed()
        {
            using (var bmp = _TwoColourBitmap())
            {
                var irs = new ImageResizeSettings(20, 20) { PreserveAspect = true };
                // The 20x10 source fits the 20x20 box unscaled and is centred, leaving rows 0 to 4
                // and 15 to 19 transparent above and below the image in rows 5 to 14.
                using (var image = bmp.Resize(irs))
                {
                    Assert.Equal(new Size(20, 20), image.Size);
                    Assert.Equal(0, ((Bitmap)image).GetPixel(10, 2).A);
                    Assert.Equal(0, ((Bitmap)image).GetPixel(10, 17).A);
                    _AssertColour(Color.Red, image, 2, 10);
                    _AssertColour(Color.Blue, image, 17, 10);
                }
                // Trim drops the padding, so the output shrinks to the drawn 20x10.
                irs.Trim = true;
                using (var image = bmp.Resize(irs))
                {
                    Assert.Equal(new Size(20, 10), image.Size);
                }
                var irsSwap = new ImageResizeSettings(10, 20) { PreserveAspect = true, MaySwap = true };
                // MaySwap turns the 10x20 box into 20x10, which the landscape source fills exactly
                // with no padding.
                using (var image = bmp.Resize(irsSwap))
                {
                    Assert.Equal(new Size(20, 10), image.Size);
                    _AssertColour(Color.Red, image, 2, 5);
                }
            }
        }

        // Each orientation turns this 3x2 grid of red levels upright, as its EXIF meaning asks.
        [Theory]
        [InlineData(ImageOrientation.Original, "1 2 3|4 5 6")]
        [InlineData(ImageOrientation.MirrorOriginal, "3 2 1|6 5 4")]
        [InlineData(ImageOrientation.Half, "6 5 4|3 2 1")]
        [InlineData(ImageOrientation.MirrorHalf, "4 5 6|1 2 3")]
        [InlineData(ImageOrientation.MirrorThreeQuarter, "1 4|2 5|3 6")]
        [InlineData(ImageOrientation.ThreeQuarter, "4 1|5 2|6 3")]
        [InlineData(ImageOrientation.MirrorOneQuarter, "6 3|5 2|4 1")]
        [InlineData(ImageOrientation.OneQuarter, "3 6|2 5|1 4")]
        public void OrientationTurnsImageUpright(ImageOrientation orient, string strExpected)
        {
            using (var bmp = new Bitmap(3, 2))
            {
                for (int i = 0; i < 6; i++)
                    bmp.SetPixel(i % 3, i / 3, Color.FromArgb(i + 1, 0, 0));

                int degRotate;
                bool fFlip;
                orient.GetAdjustment(out degRotate, out fFlip);
                var matrix = ImagingHelpers.GetTransformForAdjustment(degRotate, fFlip, bmp.Size);
                // Quarter turns swap the sides, so the 3x2 grid becomes 2x3 in the four
                // quarter-turn cases.
                var size = matrix.TransformSizeSquareRotate(bmp.Size);
                // For Original, Resize returns null because nothing changes, and the null cast
                // falls back to the source bitmap.
                var image = (Bitmap)bmp.Resize(new ImageResizeSettings(size), matrix) ?? bmp;

                // Each row's red levels are joined by spaces and the rows by "|", which matches
                // the layout of the InlineData strings.
                var strActual = String.Join("|", Enumerable.Range(0, image.Height).Select(
                    y => String.Join(" ", Enumerable.Range(0, image.Width).Select(x => image.GetPixel(x, y).R))));
                Assert.Equal(strExpected, strActual);
            }
        }

        [Fact]
        public void MetadataIsReadFromExif()
        {
            // The file is read from a data folder relative to the test's working directory.
            using (var image = Image.FromFile(Path.Combine("data", "exif.jpg")))
            {
                Assert.Equal(ImageOrientation.ThreeQuarter, image.GetOrientation());
                Assert.Equal("Test photo", image.GetDescription());
                Assert.Equal(new DateTime(2021, 6, 15, 14, 30, 0), image.GetDateTime());
            }
            int degRotate;
            bool fFlip;
            // Zero is not a defined orientation value, so GetAdjustment rejects it.
            Assert.Throws<ArgumentOutOfRangeException>(() => ((ImageOrientation)0).GetAdjustment(out degRotate, out fFlip));
        }

        [Fact]
        public void FilesLoadDisconnectedAndSaveAsJpeg()
        {
            // GetTempFileName creates an empty file; the PNG overwrites it, and the JPEG path sits
            // beside it with a .jpg extension.
            var strPng = Path.GetTempFileName();
            var strJpeg = Path.ChangeExtension(strPng, ".jpg");
            try
            {
                using (var bmp = _TwoColourBitmap())
                {
                    bmp.Save(strPng, ImageFormat.Png);
                }
                using (var image = ImagingHelpers.FromFileDisconnect(strPng))
                {
                    // Deleting the PNG while the image is still open, then reading a pixel, shows
                    // that the loaded image holds no handle on its file.
                    File.Delete(strPng);
                    _AssertColour(Color.Blue, image, 15, 5);

                    image.SaveJpeg(strJpeg, 90);
                    // A quality of 101 lies past the top of the JPEG quality range, so the save
                    // throws.
                    Assert.Throws<ArgumentException>(() => image.SaveJpeg(strJpeg, 101));
                }
                using (var image = Image.FromFile(strJpeg))
                {
                    Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                    Assert.Equal(new Size(20, 10), image.Size);
                }
            }
            finally
            {
                // File.Delete does nothing when the file is missing, so cleanup still works after
                // the PNG was already deleted or when a failure came before the JPEG was written.
                File.Delete(strPng);
                File.Delete(strJpeg);
            }
        }
    }
}
