/*
 * Lets XAML set HTML on a WPF WebBrowser through an attached property named "Html". Each change of
 * the value is pushed into the browser with NavigateToString, so the control shows the bound
 * string as a page.
 */
using System.Windows;
using System.Windows.Controls;

namespace pelteNo{
       public static class BrowserBehavior
        {
            public static readonly DependencyProperty HtmlProperty =
                DependencyProperty.RegisterAttached(
                    "Html",
                    typeof (string),
                    typeof (BrowserBehavior),
                    new FrameworkPropertyMetadata(OnHtmlChanged));

            [System.Windows.AttachedPropertyBrowsableForType(typeof(WebBrowser))]
            public static string GetHtml(WebBrowser d)
            {
                return (string) d.GetValue(HtmlProperty);
            }

            public static void SetHtml(WebBrowser d, string value)
            {
                d.SetValue(HtmlProperty, value);
            }

            static void OnHtmlChanged(
                DependencyObject d,
                DependencyPropertyChangedEventArgs e)
            {
                var webBrowser = d as WebBrowser;
                // Targets other than a WebBrowser are ignored, and so is a null new value, so
                // clearing the property leaves the last rendered page in place.
                if (webBrowser != null && e.NewValue != null)
                {
                    webBrowser.NavigateToString(e.NewValue as string);
                }
            }
        }
}
