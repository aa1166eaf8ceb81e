/*
 * Describes one thumb of a multi-value slider as a dependency object: a Value coerced into
 * optional MinimumValue and MaximumValue limits, plus a thumb brush. A change to either limit
 * re-runs the coercion of Value, and every dependency property change is also announced through
 * PropertyChanged.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

#endregion

namespace Galvator.Util.Wpf.Controls
{
	public class MultiSliderItem : DependencyObject, INotifyPropertyChanged
	{
		public static DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof (double), typeof (MultiSliderItem),
				new PropertyMetadata(0.0, null, OnCoerceValueValue));
		public static DependencyProperty MinimumValueProperty =
			DependencyProperty.Register("MinimumValue", typeof (double?), typeof (MultiSliderItem),
				new PropertyMetadata(null, OnMinMaxPropertyChanged));
		public static DependencyProperty MaximumValueProperty =
			DependencyProperty.Register("MaximumValue", typeof (double?), typeof (MultiSliderItem),
				new PropertyMetadata(null, OnMinMaxPropertyChanged));
		public static DependencyProperty ThumbBrushProperty =
			DependencyProperty.Register("ThumbBrush", typeof (Brush), typeof (MultiSliderItem));
		public event PropertyChangedEventHandler PropertyChanged;
		public double Value
		{
			get { return (double) GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}
		public double? MinimumValue
		{
			get { return (double?) GetValue(MinimumValueProperty); }
			set { SetValue(MinimumValueProperty, value); }
		}
		public double? MaximumValue
		{
			get { return (double?) GetValue(MaximumValueProperty); }
			set { SetValue(MaximumValueProperty, value); }
		}
		public Brush ThumbBrush
		{
			get { return (Brush) GetValue(ThumbBrushProperty); }
			set { SetValue(ThumbBrushProperty, value); }
		}
		/// <summary>
		/// Each dependency property change, including a coerced change of Value, becomes a
		/// PropertyChanged event named after that property.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			PropertyChanged.Raise(this, new PropertyChangedEventArgs(e.Property.Name));
		}
		private static object OnCoerceValueValue(DependencyObject d, object baseValue)
		{
			var itm = (MultiSliderItem) d;
			var coercedValue = (double) baseValue;
			// A null limit means no bound on that side. The lower limit is tested first: with
			// limits 0.2 and 0.5, a value of 0.1 becomes 0.2 and 0.7 becomes 0.5.
			if (coercedValue < itm.MinimumValue.GetValueOrDefault() && itm.MinimumValue.HasValue)
				coercedValue = itm.MinimumValue.Value;
			else if (coercedValue > itm.MaximumValue.GetValueOrDefault() && itm.MaximumValue.HasValue)
				coercedValue = itm.MaximumValue.Value;
			return coercedValue;
		}
		private static void OnMinMaxPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// WPF keeps the uncoerced base value, so widening a limit can restore a value that was
			// clamped earlier.
			d.CoerceValue(ValueProperty);
		}
	}
}
