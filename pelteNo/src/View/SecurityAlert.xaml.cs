/*
 * Modal Yes/No prompt: each button sets DialogResult, which ShowDialog returns to the caller, and
 * closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace pelteNo.View
{
    /// <summary>
    /// Interaction logic for SecurityAlert.xaml
    /// </summary>
    public partial class SecurityAlert : Window
	{
        public SecurityAlert()
		{
			this.InitializeComponent();
		}

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Needs Owner set before showing, and places the window 30 units below the owner's top
            // edge.
            this.Top = this.Owner.Top + 30;

        }
	}
}
