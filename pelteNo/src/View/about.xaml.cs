/*
 * Code-behind for the About user control, whose hyperlink opens its target outside the
 * application.
 */
using System.Diagnostics;
using System.Windows.Controls;

namespace pelteNo.View
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : UserControl
    {
        public About()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Starts the absolute URI as a process, leaving the choice of handler to the system.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
