using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace Galvator.Util.Wpf.Controls
{
    /// <summary>Represents a control that allows the user to select from a range of options by moving a slider.</summary>
    public partial class MultiSlider : ItemsControl
    {
        /// <summary>Identifies the IsSnapToTickEnabled dependency property.</summary>
        public static DependencyProperty IsSnapToTickEnabledProperty = DependencyProperty.Register("IsSnapToTickEnabled", typeof(bool), typeof(MultiSlider));
        /// <summary>Identifies the Maximum dependency property.</summary>
        public static DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(MultiSlider), new PropertyMetadata(1.0));
        /// <summary>Identifies the Minimum dependency property.</summary>
        public static DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(MultiSlider));
        /// <summary>Identifies the TickFrequency dependency property.</summary>
        public static DependencyProperty TickFrequencyProperty = DependencyProperty.Register("TickFrequency", typeof(double), typeof(MultiSlider));
        /// <summary>Identifies the TickPlacement dependency property.</summary>
        public static DependencyProperty TickPlacementProperty = DependencyProperty.Register("TickPlacement", typeof(TickPlacement), typeof(MultiSlider));
        /// <summary>Identifies the Ticks dependency property.</summary>
        public static DependencyProperty TicksProperty = DependencyProperty.Register("Ticks", typeof(DoubleCollection), typeof(MultiSlider));

        /// <summary>Initializes a new MultiSlider.</summary>
        public MultiSlider()
        {
            // Loads the XAML markup for this control.
            InitializeComponent();
        }
        /// <summary>Gets or sets the smallest value for the range of values of a Slider.</summary>
        public double Minimum
        {
            get
            {
                return (double)GetValue(MinimumProperty);
            }
            set
            {
                // Neither property is coerced against the other, so Minimum may be set above
                // Maximum.
                SetValue(MinimumProperty, value);
            }
        }

        /// <summary>Gets or sets the largest value for the range of values of a Slider.</summary>
        public double Maximum
        {
            get
            {
                return (double)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        /// <summary> Gets or sets a value indicating whether the value of a slider is moved to the closest tick mark when the user releases the mouse-key if the MouseMove event occurs between two adjacent tick marks.</summary>
        public bool IsSnapToTickEnabled
        {
            get
            {
                return (bool)GetValue(IsSnapToTickEnabledProperty);
            }
            set
            {
                SetValue(IsSnapToTickEnabledProperty, value);
            }
        }

        /// <summary>Gets or sets a value that specifies how often tick marks appear along the slider.</summary>
        public double TickFrequency
        {
            get
            {
                return (double)GetValue(TickFrequencyProperty);
            }
            set
            {
                SetValue(TickFrequencyProperty, value);
            }
        }

        /// <summary>Gets or sets a value that indicates whether and how tick marks are drawn on either side of the horizontal Slider.</summary>
        public TickPlacement TickPlacement
        {
            get
            {
                return (TickPlacement)GetValue(TickPlacementProperty);
            }
            set
            {
                SetValue(TickPlacementProperty, value);
            }
        }

        /// <summary>Gets or sets a DoubleCollection of floating point values that indicates the position and number of tick marks that appear on the Slider.</summary>
        public DoubleCollection Ticks
        {
            get
            {
                return (DoubleCollection)GetValue(TicksProperty);
            }
            set
            {
                // No default is registered, so Ticks is null until it is set.
                SetValue(TicksProperty, value);
            }
        }
    }
}
