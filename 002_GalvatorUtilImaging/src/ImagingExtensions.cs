/*
 * Extension methods over System.Drawing for orienting, measuring and resizing images. The
 * Transform methods push a rectangle's corners through a Matrix and return their axis-aligned
 * bounding box. Resize clips the crop, measures it through the transform and asks
 * ImageResizeSettings for the drawn size and canvas. It then maps the destination back through the
 * inverse matrix and calls _RenderResized, which draws under the forward transform. Other methods
 * read orientation, description and date tags, map an orientation to a rotation and mirror, and
 * save JPEG files at a chosen quality.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;

namespace Galvator.Util.Imaging
{
	public static class ImagingExtensions
	{
		public static Size TransformSizeSquareRotate(this Matrix matrix, Size size)
		{
			if (matrix.IsIdentity)
				return size;

			var sizeF = TransformSizeSquareRotate(matrix, (SizeF)size);
			return new Size((int)(sizeF.Width + 0.5f), (int)(sizeF.Height + 0.5f));
		}

		public static SizeF TransformSizeSquareRotate(this Matrix matrix, SizeF size)
		{
			if (matrix.IsIdentity)
				return size;

			// Placing the size at the origin makes the result the bounding-box size; for example,
			// a 90-degree turn of 200x100 yields 100x200.
			var rect = new RectangleF(default(PointF), size);
			var rectTransform = TransformRectangleSquareRotate(matrix, rect);
			return rectTransform.Size;
		}

		public static Rectangle TransformRectangleSquareRotate(this Matrix matrix, Rectangle rect)
		{
			if (matrix.IsIdentity)
				return rect;

			var rectF = new RectangleF(rect.X, rect.Y, rect.Width, rect.Height);
			rectF = TransformRectangleSquareRotate(matrix, rectF);

			// convert from float to int
			int x = (int)(rectF.X + 0.5f);
			int y = (int)(rectF.Y + 0.5f);
			int cx = (int)(rectF.X + rectF.Width + 0.5f) - x;
			int cy = (int)(rectF.Y + rectF.Height + 0.5f) - y;

			return new Rectangle(x, y, cx, cy);
		}

		public static RectangleF TransformRectangleSquareRotate(this Matrix matrix, RectangleF rect)
		{
			if (matrix.IsIdentity)
				return rect;

			bool fSquareRotation;
			return TransformRectangle(matrix, rect, out fSquareRotation);
		}

		public static RectangleF TransformRectangle(this Matrix matrix, RectangleF rect, out bool fSquareRotation)
		{
			if (matrix.IsIdentity)
			{
				fSquareRotation = true;
				return rect;
			}

			// The corners are in the order top-left, top-right, bottom-left, bottom-right. All
			// four are needed because a rotation that is not a right angle can put any of them on
			// the bounding box.
			var rgptf = new PointF[4];
			rgptf[0] = rect.Location;
			rgptf[1] = new PointF(rect.Right, rect.Top);
			rgptf[2] = new PointF(rect.Left, rect.Bottom);
			rgptf[3] = rect.Location + rect.Size;
			matrix.TransformPoints(rgptf);

			float xMin = float.MaxValue, yMin = float.MaxValue;
			float xMax = float.MinValue, yMax = float.MinValue;

			// xMinY keeps the x of the first corner found with the smallest y; the strict < means
			// a later tie does not replace it.
			float xMinY = float.MinValue;
			foreach (var ptf in rgptf)
			{
				if (ptf.Y < yMin)
				{
					yMin = ptf.Y;
					xMinY = ptf.X;
				}

				xMin = Math.Min(xMin, ptf.X);

				xMax = Math.Max(xMax, ptf.X);
				yMax = Math.Max(yMax, ptf.Y);
			}

			// With no turn or a quarter turn, the top edge is level, so its first corner sits at
			// xMin or xMax. At 30 degrees, the single top corner lies strictly between them and
			// the flag is false.
			fSquareRotation = Math.Abs(xMin - xMinY) <= Constants.kepsilonSingle || Math.Abs(xMax - xMinY) <= Constants.kepsilonSingle;

			return new RectangleF(xMin, yMin, xMax - xMin, yMax - yMin);
		}

		public static void GetAdjustment(this ImageOrientation orient, out int degRotate, out bool fFlip)
		{
			// Any value outside the eight members, including zero, throws.
			switch (orient)
			{
				default:
					throw new ArgumentOutOfRangeException("orient", "Invalid enumeration value");

				case ImageOrientation.Original:
					degRotate = 0;
					fFlip = false;
					break;
				case ImageOrientation.MirrorOriginal:
					degRotate = 0;
					fFlip = true;
					break;
				case ImageOrientation.Half:
					degRotate = 180;
					fFlip = false;
					break;
				case ImageOrientation.MirrorHalf:
					degRotate = 180;
					fFlip = true;
					break;
				case ImageOrientation.MirrorThreeQuarter:
					degRotate = +90;
					fFlip = true;
					break;
				case ImageOrientation.ThreeQuarter:
					degRotate = +90;
					fFlip = false;
					break;
				case ImageOrientation.MirrorOneQuarter:
					degRotate = -90;
					fFlip = true;
					break;
				case ImageOrientation.OneQuarter:
					degRotate = -90;
					fFlip = false;
					break;
			}
		}

		public static ImageOrientation GetOrientation(this Image image)
		{
			const int kpropidOrientation = 0x0112; // PropertyTagOrientation
			var orientation = _SafeGetPropertyItem(image, kpropidOrientation);

			const short knPropertyTypeShort = 3; // PropertyTagTypeShort
			// Only a short-typed tag is used. Its first two bytes are read as Int16 in machine
			// byte order and cast straight to the enum, so a value outside 1..8 makes
			// GetAdjustment throw later. A missing tag gives Original.
			return orientation != null && orientation.Type == knPropertyTypeShort
				? (ImageOrientation)BitConverter.ToInt16(orientation.Value, 0)
				: ImageOrientation.Original;
		}

		public static string GetDescription(this Image image)
		{
			const int kpropidImageDescription = 0x010e; // PropertyTagImageDescription
			var description = _SafeGetPropertyItem(image, kpropidImageDescription);

			const int knPropertyTypeAscii = 2; // PropertyTagTypeASCII
			// Len - 1 drops the ASCII value's terminating byte; a missing or non-ASCII tag gives
			// null.
			return description != null && description.Type == knPropertyTypeAscii
				? Encoding.ASCII.GetString(description.Value, 0, description.Len - 1)
				: null;
		}

		public static DateTime GetDateTime(this Image image)
		{
			const int kpropidDateTimeDigitized = 0x9004; // PropertyTagExifDTDigitized
			const int kpropidDateTimeOriginal = 0x9003; // PropertyTagExifDTOrig
			const int kpropidDateTime = 0x0132; // PropertyTagDateTime

			// The tags are tried in this order, and the first one that parses in the yyyy:MM:dd
			// HH:mm:ss form wins; a tag that fails to parse falls through to the next.
			int[] rgpropid = new[] { kpropidDateTimeDigitized, kpropidDateTimeOriginal, kpropidDateTime };
			const int knPropertyTypeAscii = 2; // PropertyTagTypeASCII
			const string kstrPropertyFormat = "yyyy:MM:dd HH:mm:ss";

			DateTime? dtVal = null;
			foreach (var propid in rgpropid)
			{
				var itemDateTime = _SafeGetPropertyItem(image, propid);

				DateTime dt;
				if (itemDateTime != null
					&& itemDateTime.Type == knPropertyTypeAscii
					&& DateTime.TryParseExact(
						Encoding.ASCII.GetString(itemDateTime.Value, 0, itemDateTime.Len - 1),
						kstrPropertyFormat,
						CultureInfo.InvariantCulture,
						DateTimeStyles.AssumeLocal, out dt))
				{
					dtVal = dt;
					break;
				}
			}

			// With no usable tag, the result is default(DateTime), that is, DateTime.MinValue.
			return dtVal.HasValue ? dtVal.Value : default(DateTime);
		}

		public static Image Resize(this Image image, ImageResizeSettings irs)
		{
			// An identity matrix, disposed after the call, means no rotation or flip is applied.
			using (var matrix = new Matrix())
				return Resize(image, irs, new Rectangle(default(Point), image.Size), matrix);
		}

		public static Image Resize(this Image image, ImageResizeSettings irs, Matrix matrixTransform)
		{
			return Resize(image, irs, new Rectangle(default(Point), image.Size), matrixTransform);
		}

		public static Image Resize(this Image image, ImageResizeSettings irs, Rectangle rectCrop, Matrix matrixTransform)
		{
			if (image == null)
				throw new ArgumentNullException("image");
			if (irs == null)
				throw new ArgumentNullException("irs");
			if (matrixTransform == null)
				throw new ArgumentNullException("matrixTransform");

			// clip the crop rect to the image size
			var rectImage = new Rectangle(default(Point), image.Size);
			// A crop larger than the image shrinks to the image, and a crop wholly outside it
			// becomes Rectangle.Empty. The following check returns null, not a copy, when the
			// size, crop and transform change nothing, so callers must handle null.
			rectCrop = Rectangle.Intersect(rectImage, rectCrop);

			// if the source and dest sizes are identical, no transformation needs to be done
			if (matrixTransform.IsIdentity && image.Size == irs.OutputSize && image.Size == rectCrop.Size)
				return null;

			// calculate the resize dims
			var sizeSource = ImagingExtensions.TransformRectangleSquareRotate(matrixTransform, rectCrop).Size;
			var sizeDrawn = irs.DrawnSizeForSettings(sizeSource);

			// calculate new size
			Size sizeFinal;
			Point ptCenter;
			bool fNeedTransparent;
			// Only this branch letterboxes: the canvas is the whole box and the drawn image is
			// centred on a transparent fill. For example, a box of 800x600 with a drawn size of
			// 800x450 gives ptCenter (0,75). Otherwise the canvas is exactly the drawn size.
			if (irs.UseWidthAndHeight && irs.PreserveAspect && !irs.Trim)
			{
				// The box turns with MaySwap, as it does for the drawn size.
				sizeFinal = irs.OutputSizeFor(sizeSource);
				ptCenter = (fNeedTransparent = (sizeFinal != sizeDrawn))
					? new Point((sizeFinal.Width - sizeDrawn.Width) / 2, (sizeFinal.Height - sizeDrawn.Height) / 2)
					: default(Point);
			}
			else
			{
				sizeFinal = sizeDrawn;
				ptCenter = default(Point);
				fNeedTransparent = false;
			}

			// create dest; Graphics can't draw on an indexed palette, so such images get 32-bit colour
			var imageDest = new Bitmap(sizeFinal.Width, sizeFinal.Height,
				fNeedTransparent || (image.PixelFormat & PixelFormat.Indexed) != 0
					? PixelFormat.Format32bppArgb
					: image.PixelFormat);

			using (var gfx = Graphics.FromImage(imageDest))
			{
				// The caller's matrix is cloned before inverting, so it stays unchanged for
				// drawing.
				var matrixInverse = matrixTransform.Clone();
				matrixInverse.Invert();

				// The destination is mapped back through the inverse because _RenderResized draws
				// under the forward transform, which then places it at ptCenter with size
				// sizeDrawn.
				var rectDest = ImagingExtensions.TransformRectangleSquareRotate(matrixInverse, new Rectangle(ptCenter, sizeDrawn));
				matrixInverse.Dispose();

				_RenderResized(image, irs, rectCrop, matrixTransform, rectDest, fNeedTransparent, gfx);
			}

			return imageDest;
		}

		public static void SaveJpeg(this Image image, string strFilename, int quality)
		{
			if (image == null)
				throw new ArgumentNullException("image");
			if (quality < 0 || quality > 100)
				throw new ArgumentException("value must be between 0 and 100 inclusive", "quality");

			using (var parms = new EncoderParameters(1))
			{
				var ici = _IciLookupCodec("image/jpeg");

				// Quality is passed as a long, the value type of the Quality encoder parameter.
				parms.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
				image.Save(strFilename, ici, parms);
			}
		}

		// private static helpers
		private static void _RenderResized(Image image, ImageResizeSettings irs, Rectangle rectSource, Matrix matrixTransform, Rectangle rectDest, bool fNeedTransparent, Graphics gfx)
		{
			gfx.Transform = matrixTransform;

			if (irs.HighQuality)
				gfx.InterpolationMode = InterpolationMode.HighQualityBicubic;

			if (fNeedTransparent)
				gfx.Clear(Color.FromArgb(0, Color.White));

			RectangleF rectfDest = rectDest;
			RectangleF rectfSource = rectSource;

			// when scaling, inflate the dest by a few pixels
			if (rectSource.Width != rectDest.Width || rectSource.Height != rectDest.Height)
			{
				// The larger ratio comes from the shorter side, which grows by 3 pixels while the
				// other side grows in proportion, centred. For example, 100x50 gives a scale of
				// 1.06, so 106x53 shifted by -3 and -1.5.
				float scale = Math.Max((rectfDest.Width + 3f) / rectfDest.Width, (rectfDest.Height + 3f) / rectfDest.Height);

				float dim = rectfDest.Width * scale;
				rectfDest.X -= (dim - rectfDest.Width) / 2f;
				rectfDest.Width = dim;

				dim = rectfDest.Height * scale;
				rectfDest.Y -= (dim - rectfDest.Height) / 2f;
				rectfDest.Height = dim;
			}

			gfx.DrawImage(image, rectfDest, rectfSource, GraphicsUnit.Pixel);
		}

		private static PropertyItem _SafeGetPropertyItem(Image image, int propid)
		{
			// GetPropertyItem throws when the tag is absent; any exception becomes null.
			try { return image.GetPropertyItem(propid); }
			catch { return null; }
		}

		private static ImageCodecInfo _IciLookupCodec(string strMimeType)
		{
			// Returns the first encoder with a matching MIME type, or null if none matches.
			var codecs = ImageCodecInfo.GetImageEncoders();
			for (int i = 0; i < codecs.Length; i++)
				if (codecs[i].MimeType == strMimeType)
					return codecs[i];

			return null;
		}
	}
}
