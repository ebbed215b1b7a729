/*
 * WPF user control code-behind; construction only loads the XAML layout.
 */
using System.Net.Security;
using System.Windows;
using System.Windows.Controls;

namespace pelteNo.View
{
    /// <summary>
    /// Interaction logic for ProfileSelectionPage.xaml
    /// </summary>
    public partial class ProfileSelectionPage : UserControl
    {
        public ProfileSelectionPage()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
            
        }
    }
}
