using System.Windows;
using System.Windows.Controls;
using pelteNo.Utility;

namespace pelteNo.View
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        public Settings()
        {
            // Settings.xaml declares only an empty TabControl named SettingsTab.
            InitializeComponent();
        }
    }
}
