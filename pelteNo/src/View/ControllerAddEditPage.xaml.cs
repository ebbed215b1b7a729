using System.Windows;
using System.Windows.Controls;
using pelteNo.Utility;

namespace pelteNo.View
{
    /// <summary>
    /// Interaction logic for ControllerAddEditPage.xaml
    /// </summary>
    public partial class ControllerAddEditPage : UserControl
    {
        public ControllerAddEditPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Save is enabled once both fields hold text; DelegateCommand does not requery by itself.
        /// </summary>
        private void Field_TextChanged(object sender, TextChangedEventArgs e)
        {
            ControllerAddEditPageViewModel vm = DataContext as ControllerAddEditPageViewModel;
            if (vm != null)
            {
                (vm.CmdSave as DelegateCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The page was pushed over the gateway list; the button's command saves or drops the entry.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            ViaAppState.GetInstance.PopPage();
        }
    }
}
