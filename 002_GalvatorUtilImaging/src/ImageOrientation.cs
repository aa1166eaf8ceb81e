/*
 * Eight orientations numbered one to eight, as read from an image's orientation tag.
 */
using System;
using System.Drawing.Drawing2D;

namespace Galvator.Util.Imaging
{
	public enum ImageOrientation
	{
		Original = 1,
		MirrorOriginal,
		Half,
		MirrorHalf,
		MirrorThreeQuarter,
		ThreeQuarter,
		MirrorOneQuarter,
		OneQuarter
	}
}
