/*
 * Builds fixed colour lookup tables of 1530 entries and serves them by index or enumeration. Each
 * subclass supplies its colours through _GetTable, which the base constructor calls once and
 * copies. The rainbow and muted tables are created on first access and cached in static fields,
 * and building the muted table first builds the rainbow table it is derived from.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Drawing;

namespace Galvator.Util.Imaging
{
	public abstract class ColorTable : IEnumerable<Color>
	{
		// public
		private static ColorTable _rainbow;
		private static ColorTable _mutedRainbow;

		// returns a color table for a 0..1530 rainbow 
		public static ColorTable Rainbow
		{
			get
			{
				if (_rainbow == null)
					_rainbow = new RainbowColorTable();
				return _rainbow;
			}
		}

		public static ColorTable MutedRainbow
		{
			get
			{
				if (_mutedRainbow == null)
					_mutedRainbow = new MutedRainbowColorTable();
				return _mutedRainbow;
			}
		}

		public Color this[int index]
		{
			get { return _table[index]; }
		}

		public int Count
		{
			get { return _table.Length; }
		}

		public IEnumerator<Color> GetEnumerator()
		{
			for (int i = 0; i < _table.Length; i++)
				yield return _table[i];
		}

		// subclass p/i
		protected abstract Color[] _GetTable();

		public ColorTable()
		{
			// This abstract call runs before any subclass constructor body, so _GetTable must not
			// depend on subclass fields.
			_table = _GetTable().ToArray();
		}

		private Color[] _table;
		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	public class RainbowColorTable : ColorTable
	{
		// ctor - internal - use the static
		internal RainbowColorTable()
		{
		}

		protected override Color[] _GetTable()
		{
			var rgclr = new Color[6 * 255];
			for (int i = 0; i < rgclr.Length; i++)
			{
				// The channels ramp over six 255-step segments: i=0 gives red (255,0,0), 255
				// yellow, 510 green, 765 cyan, 1020 blue and 1275 magenta, and the last entries
				// head back toward red.
				int r = Math.Max(0, Math.Min(255, Math.Max(i - 1020, 510 - i)));
				int g = Math.Max(0, Math.Min(255, Math.Min(i, 1020 - i)));
				int b = Math.Max(0, Math.Min(255, Math.Min(i - 510, 6 * 255 - i)));
				rgclr[i] = Color.FromArgb(255, _LinearToCurved(r), _LinearToCurved(g), _LinearToCurved(b));
			}

			return rgclr;
		}

		private static int _LinearToCurved(double linear)
		{
			// Maps 0..255 onto a quarter sine wave, so 0 stays 0, 255 stays 255 and the midpoint
			// 127.5 becomes 180.
			double rad = (linear / 255) * (Math.PI / 2);
			return (int)(255 * Math.Sin(rad) + 0.5);
		}
	}

	public class MutedRainbowColorTable : ColorTable
	{
		// ctor - internal - use the static
		internal MutedRainbowColorTable()
		{
		}

		protected override Color[] _GetTable()
		{
			var table = ColorTable.Rainbow;
			var rgclr = new Color[table.Count];
			for (int i = 0; i < rgclr.Length; i++)
			{
				var clr = table[i];
				// Every rainbow entry has at least one channel at 255, so sum is never zero.
				// Scaling brings R+G+B to about 255; for example, yellow (255,255,0) becomes
				// (128,128,0).
				double sum = clr.R + clr.G + clr.B;
				var scale = 255 / sum;
				rgclr[i] = Color.FromArgb(
					(int)(clr.R * scale + 0.5),
					(int)(clr.G * scale + 0.5),
					(int)(clr.B * scale + 0.5));
			}

			return rgclr;
		}
	}
}
