/*
 * A button with a bindable IsOperationInProgress flag that is false by default. The static
 * constructor registers the flag and sets the default style key to this type, so a style keyed to
 * this type applies instead of the plain Button style.
 */
using System.Windows;
using System.Windows.Controls;
using pelteNo.Utility;

namespace pelteNo.Utility
{
    public class VIAProgressButton : Button
    {
        public static readonly DependencyProperty IsOperationInProgressProperty;

        static VIAProgressButton()
        {
            IsOperationInProgressProperty = DependencyProperty.Register("IsOperationInProgress", typeof(bool), typeof(VIAProgressButton), new UIPropertyMetadata(false));
           
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(VIAProgressButton),
                      new FrameworkPropertyMetadata(typeof(VIAProgressButton)));
        }

        public bool IsOperationInProgress
        {
            get { return (bool)GetValue(IsOperationInProgressProperty); }
            set
            {
                SetValue(IsOperationInProgressProperty, value);
            }

        }

    }
}
