/*
 * Edits a list of gradient stops through a list box, buttons and a multi-thumb slider. The stops
 * live in GradientStops, and _BuildSliderItems makes one slider item per stop, two-way binding the
 * thumb brush to the stop colour and the stop offset to the item's value. The private SliderItems
 * property feeds these items to multiSlider1. Handlers either change colours in place, or insert
 * or remove stops and then rebuild the slider items, whose limits are wired by position. Every
 * handler indexes GradientStops with the list box selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Galvator.Util.Wpf.Controls;
using Application = System.Windows.Application;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using ColorDialog = System.Windows.Forms.ColorDialog;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace Galvator.Util.Imaging.Wpf.Controls
{
	/// <summary>
	/// Interaction logic for ColorGradientEditor.xaml
	/// </summary>
	public partial class ColorGradientEditor : UserControl
	{
		public static readonly DependencyProperty GradientStopsProperty =
			DependencyProperty.Register("GradientStops", typeof (GradientStopCollection), typeof (ColorGradientEditor));
		/// <summary>
		/// This is a dependency property so that assigning a rebuilt collection reaches
		/// multiSlider1 through the binding set in the constructor.
		/// </summary>
		private static DependencyProperty SliderItemsProperty = 
			DependencyProperty.Register("SliderItems", typeof (ObservableCollection<MultiSliderItem>), typeof (ColorGradientEditor));
		public GradientStopCollection GradientStops
		{
			get { return (GradientStopCollection)GetValue(GradientStopsProperty); }
			private set { SetValue(GradientStopsProperty, value); }
		}
		private ObservableCollection<MultiSliderItem> _SliderItems
		{
			get { return (ObservableCollection<MultiSliderItem>)GetValue(SliderItemsProperty); }
			set { SetValue(SliderItemsProperty, value); }
		}
		public ColorGradientEditor()
		{
			InitializeComponent();
			GradientStops = new GradientStopCollection((GradientStopCollection)FindResource("defaultGradientStopCollection"));
			_SliderItems = _BuildSliderItems(GradientStops, (IValueConverter)FindResource("colorToBrushConverter1"));
			_RegisterBinding(multiSlider1, MultiSlider.ItemsSourceProperty, this, SliderItemsProperty);
		}
		private static ObservableCollection<MultiSliderItem> _BuildSliderItems(GradientStopCollection gradientStops, IValueConverter colorConverter)
		{
			// A factory is repeated rather than one item, so each stop gets its own
			// MultiSliderItem instance.
			var items =
				new ObservableCollection<MultiSliderItem>(
					from func in Enumerable.Repeat(new Func<MultiSliderItem>(() => new MultiSliderItem()), gradientStops.Count) 
					select func());
			for (var i = 0; i < items.Count; i++)
			{
				_RegisterBinding(items[i], MultiSliderItem.ThumbBrushProperty, gradientStops[i], GradientStop.ColorProperty, colorConverter);
				// Value is set before the offset binding below, because that binding begins by
				// copying the item's Value into the stop; with the default 0, every Offset would
				// be lost.
				items[i].Value = gradientStops[i].Offset;
				_RegisterBinding(gradientStops[i], GradientStop.OffsetProperty, items[i], MultiSliderItem.ValueProperty);
			}
			// At least one stop is needed. Pinning the first item to 0 coerces its Value, and
			// through the binding the first stop's Offset, to 0; the last item is pinned to 1 the
			// same way, and with a single item the 1.0 limits win.
			items[0].MinimumValue = 0.0;
			items[0].MaximumValue = 0.0;
			// Inner thumbs are limited by their neighbours' values, so thumbs cannot pass each
			// other.
			for (var i = 1; i < items.Count - 1; i++)
			{
				_RegisterBinding(items[i], MultiSliderItem.MinimumValueProperty, items[i - 1], MultiSliderItem.ValueProperty);
				_RegisterBinding(items[i], MultiSliderItem.MaximumValueProperty, items[i + 1], MultiSliderItem.ValueProperty);
			}
			items[items.Count - 1].MinimumValue = 1.0;
			items[items.Count - 1].MaximumValue = 1.0;
			return items;
		}
		private static void _RegisterBinding(
			DependencyObject targetObject, 
			DependencyProperty targetProperty, 
			object sourceObject, 
			DependencyProperty sourceProperty,
			IValueConverter converter = null)
		{
			var bind = new Binding
			{
				Source = sourceObject,
				Path = new PropertyPath(sourceProperty),
				Converter = converter,
				Mode = BindingMode.TwoWay
			};
			BindingOperations.SetBinding(targetObject, targetProperty, bind);
		}
		/// <summary>
		/// Only colours are swapped, so offsets stay put while the colour and selection move up one
		/// place; this needs a selection above index 0.
		/// </summary>
		private void MoveUpButton_Click(object sender, RoutedEventArgs e)
		{
			var selected = listBox1.SelectedIndex;
			var col = GradientStops[selected].Color;
			GradientStops[selected].Color = GradientStops[selected - 1].Color;
			GradientStops[selected - 1].Color = col;
			listBox1.SelectedIndex = selected - 1;
		}
		private void MoveDownButton_Click(object sender, RoutedEventArgs e)
		{
			var selected = listBox1.SelectedIndex;
			var col = GradientStops[selected].Color;
			GradientStops[selected].Color = GradientStops[selected + 1].Color;
			GradientStops[selected + 1].Color = col;
			listBox1.SelectedIndex = selected + 1;
		}
		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			_PromptAndInsert(GradientStops.Count);
		}
		private void _InsertNewStop(Color color, int index)
		{
			// Each stop is detached from its old slider item so the rescaling below is not pushed
			// into those items and clamped by their limits. The offset is saved and written back
			// because clearing the binding drops the bound value.
			for (var i = 0; i < GradientStops.Count; i++)
			{
				var offset = GradientStops[i].Offset;
				BindingOperations.ClearBinding(GradientStops[i], GradientStop.OffsetProperty);
				GradientStops[i].Offset = offset;
			}
			// The target slot for Count + 1 evenly spaced stops is clamped between the neighbours'
			// old offsets; with four stops at 0, 1/3, 2/3, 1 and index 2, it is 0.5.
			var newOffset = index*(1.0/GradientStops.Count);
			if (index > 0)
			{
				newOffset = Math.Max(newOffset, GradientStops[index - 1].Offset);
				// Stops before the gap are scaled toward 0; in the example, stop 1 goes from 1/3
				// to 0.25. For index Count this also scales the last stop, from 1 to 0.75, leaving
				// 1 for the new stop.
				var currentOffset = ((double) index - 1)/(GradientStops.Count - 1);
				var wantedOffset = ((double) index - 1)/GradientStops.Count;
				var scale = wantedOffset/currentOffset;
				for (var i = 1; i < index; ++i)
					GradientStops[i].Offset *= scale;
			}
			if (index < GradientStops.Count)
			{
				newOffset = Math.Min(newOffset, GradientStops[index].Offset);
				var currentOffset = ((double) index)/(GradientStops.Count - 1);
				var wantedOffset = ((double) index + 1)/GradientStops.Count;
				// The distance to 1 of stops from index to the next-to-last shrinks; in the
				// example, stop 2 goes from 2/3 to 0.75, giving 0, 0.25, 0.5, 0.75, 1.
				var scale = (1.0 - wantedOffset)/(1.0 - currentOffset);
				for (var i = index; i < GradientStops.Count - 1; ++i)
				{
					var deltaOffset = 1.0 - GradientStops[i].Offset;
					GradientStops[i].Offset = 1.0 - deltaOffset*scale;
				}
			}
			GradientStops.Insert(index, new GradientStop(color, newOffset));
			// Slider items are rebuilt so their bindings and end limits match the new count.
			_UpdateGradientViews();
		}
		private void _UpdateGradientViews()
		{
			CollectionViewSource.GetDefaultView(GradientStops).Refresh();
			_SliderItems = _BuildSliderItems(GradientStops, (IValueConverter)FindResource("colorToBrushConverter1"));
		}
		private static Color XamlColorFromFormsColor(System.Drawing.Color color)
		{
			return Color.FromArgb(color.A, color.R, color.G, color.B);
		}
		private static System.Drawing.Color FormsColorFromXamlColor(Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
		}
		private void EditButton_Click(object sender, RoutedEventArgs e)
		{
			using (var dlg = new ColorDialog())
			{
				var item = GradientStops[listBox1.SelectedIndex];
				dlg.Color = FormsColorFromXamlColor(item.Color);
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					item.Color = XamlColorFromFormsColor(dlg.Color);
			}
		}
		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			// Remaining offsets are not respaced; the rebuild pins the new first and last stops to
			// 0 and 1.
			GradientStops.RemoveAt(listBox1.SelectedIndex);
			_UpdateGradientViews();
		}
		private void InsertButton_Click(object sender, RoutedEventArgs e)
		{
			_PromptAndInsert(listBox1.SelectedIndex);
		}
		private void _PromptAndInsert(int insertAt)
		{
			using (var dlg = new ColorDialog())
			{
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					_InsertNewStop(XamlColorFromFormsColor(dlg.Color), insertAt);
			}
		}
	}
}
