using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;

namespace Galvator.Util.Wpf.Windows
{
    /// <summary>Represents a dialog window that provides the ability to edit the color and offset of a GradientStop.</summary>
    public partial class GradientStopEditor : Window
    {
        /// <summary>
        /// No default value or change callback is registered, so the property is null until it is
        /// set.
        /// </summary>
        public static readonly DependencyProperty GradientStopProperty = DependencyProperty.Register("GradientStop", typeof(GradientStop), typeof(GradientStopEditor));

        /// <summary>Gets or sets the GradientStop to edit.</summary>
        public GradientStop GradientStop
        {
            get
            {
                return (GradientStop)GetValue(GradientStopProperty);
            }

            set
            {
                SetValue(GradientStopProperty, value);
            }
        }

        /// <summary>Initializes a new GradientStopEditor.</summary>
        public GradientStopEditor()
        {
            // Builds the named elements in the XAML file, such as offsetTextBox.
            InitializeComponent();
        }
    }
}
