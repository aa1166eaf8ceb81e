/*
 * Holds a target box for resizing and the rules for fitting a source image into it.
 * DrawnSizeForSettings turns a source size into the size actually drawn. It uses OutputSizeFor to
 * turn the box to match the source when MaySwap is set. The settings round-trip through a
 * resize-settings XML element.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Xml.Linq;

namespace Galvator.Util.Imaging
{
	public class ImageResizeSettings
	{
		// ctors
		public ImageResizeSettings(int cx, int cy)
			: this(new Size(cx, cy))
		{
		}

		public ImageResizeSettings(Size size)
		{
			_size = size;
		}

		// public interface
		public Size OutputSize
		{
			get { return _size; }
		}

		public bool UseWidth
		{
			// Without PreserveAspect, both dimensions always count. The setters keep at least one
			// flag true, because clearing one flag sets the other.
			get { return !PreserveAspect || _fUseWidth; }
			set
			{
				_fUseWidth = value;
				if (!_fUseWidth)
					_fUseHeight = true;
			}
		}

		public bool UseHeight
		{
			get { return !PreserveAspect || _fUseHeight; }
			set
			{
				_fUseHeight = value;
				if (!_fUseHeight)
					_fUseWidth = true;
			}
		}

		public bool UseWidthAndHeight
		{
			get { return UseWidth && UseHeight; }
			set
			{
				if (!value)
					throw new ArgumentException("Can only set \"UseWidthAndHeight\" to \"true\", not \"false\"");

				UseWidth = true;
				UseHeight = true;
			}
		}

		public bool PreserveAspect
		{
			get { return _fPreserveAspect; }
			set
			{
				// can't preserve aspect if either output dim is zero
				if (value && (OutputSize.Width == 0 || OutputSize.Height == 0))
					throw new InvalidOperationException("Cannot preserve aspect ratio for a Size with a dimension of zero");

				_fPreserveAspect = value;
			}
		}

		public bool MaySwap
		{
			get { return _fMaySwap; }
			set { _fMaySwap = value; }
		}

		public bool HighQuality
		{
			get { return _fHighQuality; }
			set { _fHighQuality = value; }
		}

		public bool Trim
		{
			get;
			set;
		}

		/// <summary>
		/// The output box for a source of the given size.
		/// </summary>
		internal Size OutputSizeFor(Size sizeOriginal)
		{
			// Swaps the box when it and the source differ in portrait versus landscape. For
			// example, a box of 800x600 with a 600x900 source becomes 600x800.
			return MaySwap
				? (OutputSize.Width < OutputSize.Height) != (sizeOriginal.Width < sizeOriginal.Height)
					? new Size(OutputSize.Height, OutputSize.Width)
					: OutputSize
				: OutputSize;
		}

		public Size DrawnSizeForSettings(Size sizeOriginal)
		{
			Size size = OutputSizeFor(sizeOriginal);

			// Without PreserveAspect, the box is returned unchanged and the source is stretched to
			// fill it.
			if (PreserveAspect)
			{
				if (sizeOriginal.Width == 0 || sizeOriginal.Height == 0)
					throw new ArgumentException("Neither input dimension may be zero when preserving aspect ratio", "sizeOriginal");

				// An unused dimension keeps float.MaxValue, so Math.Min picks the other scale. For
				// example, a box of 800x600 and a source of 1600x900, with both dimensions used,
				// give scales of 0.5 and 0.667, so the result is 800x450.
				float scaleX = float.MaxValue, scaleY = float.MaxValue;
	
				if (UseWidth)
					scaleX = (float)size.Width / sizeOriginal.Width;
				if (UseHeight)
					scaleY = (float)size.Height / sizeOriginal.Height;
	
				var scale = Math.Min(scaleX, scaleY);
				size = new Size((int)(sizeOriginal.Width * scale + 0.5), (int)(sizeOriginal.Height * scale + 0.5));
			}

			return size;
		}

		public XElement ToXmlElement()
		{
			// The use-width and use-height attributes are written only when preserve-aspect is
			// true; the null branch adds no content.
			return new XElement("resize-settings",
				new XAttribute("width", OutputSize.Width),
				new XAttribute("height", OutputSize.Height),

				new XAttribute("preserve-aspect", PreserveAspect),
				PreserveAspect
					? new[] { new XAttribute("use-width", UseWidth), new XAttribute("use-height", UseHeight) }
					: null,

				new XAttribute("may-swap", MaySwap),
				new XAttribute("high-quality", HighQuality)
				);
		}

		public static ImageResizeSettings FromXmlElement(XElement xelm)
		{
			xelm.RequireName("resize-settings");

			var irs = new ImageResizeSettings(
				xelm.RequiredNumericAttribute("width"), xelm.RequiredNumericAttribute("height"));

			// PreserveAspect is set before the use flags, so those flags are read only when it
			// holds. If use-width and use-height are both false, setting height last leaves only
			// width in use.
			irs.PreserveAspect = xelm.RequiredBoolAttribute("preserve-aspect");

			if (irs.PreserveAspect)
			{
				irs.UseWidth = xelm.RequiredBoolAttribute("use-width");
				irs.UseHeight = xelm.RequiredBoolAttribute("use-height");
			}

			irs.MaySwap = xelm.RequiredBoolAttribute("may-swap");
			irs.HighQuality = xelm.RequiredBoolAttribute("high-quality");

			return irs;
		}

		// private
		private readonly Size _size;
		private bool _fUseWidth = true;
		private bool _fUseHeight = true;
		private bool _fPreserveAspect = false;
		private bool _fMaySwap = false;
		private bool _fHighQuality = false;
	}
}
