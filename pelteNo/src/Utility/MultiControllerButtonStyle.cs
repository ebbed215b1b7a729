/*
 * A Button subclass that uses its own type as the default style key, so WPF looks for a theme
 * style keyed to it. It adds InternalContentHeight for that style to read.
 */
using System.Windows.Controls;
using System.Windows;

namespace pelteNo.Utility
{
    public class MultiControllerButtonStyle : Button
    {
        /// <summary>
        /// Runs once per type before first use, so every instance looks up this style key instead
        /// of Button's.
        /// </summary>
        static MultiControllerButtonStyle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiControllerButtonStyle), new FrameworkPropertyMetadata(
                typeof(MultiControllerButtonStyle)));
        }

        public static readonly DependencyProperty InternalContentHeightProperty =
            DependencyProperty.Register("InternalContentHeight", typeof(double), typeof(MultiControllerButtonStyle),
            new UIPropertyMetadata(null));


        public double InternalContentHeight
        {
            get
            {
                return (double)GetValue(InternalContentHeightProperty);
            }
            set
            {
                SetValue(InternalContentHeightProperty, value);
            }
        }
    }
}
