/*
 * Loads images detached from their files and builds a matrix that rotates, mirrors, then shifts
 * the result back to the origin.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Galvator.Util.Imaging
{
	public static class ImagingHelpers
	{
		// public interface
		public static Image FromFileDisconnect(string strSource)
		{
			// Copying into a new Bitmap and disposing the loaded image lets the file be released.
			using (var image = Image.FromFile(strSource))
				return new Bitmap(image);
		}

		public static Matrix GetTransformForAdjustment(int degRotate, bool fFlip, Size sizeImage)
		{
			var matrix = new Matrix();
			if (degRotate == 0 && !fFlip)
				return matrix;

			matrix.Rotate(degRotate);

			// The mirror follows the rotation, as GetAdjustment's pairs mean.
			if (fFlip)
				matrix.Scale(-1, 1, MatrixOrder.Append);

			// For right-angle turns, two opposite corners span the result. For example, 90 degrees
			// on 200x100 sends (200,100) to (-100,200), so the shift is +100 in x.
			var rgptnCorners = new PointF[2];
			// UL corner
			rgptnCorners[0] = new PointF(0, 0);
			// BR corner
			rgptnCorners[1] = new PointF(sizeImage.Width, sizeImage.Height);

			matrix.TransformPoints(rgptnCorners);

			float x = Math.Min(rgptnCorners[0].X, rgptnCorners[1].X),
				  y = Math.Min(rgptnCorners[0].Y, rgptnCorners[1].Y);
			matrix.Translate(-x, -y, MatrixOrder.Append);

			return matrix;

		}
	}
}
