using System.Windows;
using pelteNo.Utility;

namespace pelteNo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // The app state shows its pages through this window's transitor.
            ViaAppState appState = ViaAppState.GetInstance;
            appState.ShowPageHandler = PageTransitor.Show;
            appState.ShowReversePageHandler = PageTransitor.ShowReverse;
            appState.PushPageHandler = PageTransitor.Push;
            appState.PopPageHandler = PageTransitor.Pop;
            appState.ClearPageStackHandler = PageTransitor.ClearPageStack;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The engine is initialised once the window is up; its reply shows the status page.
            ((MainWindowViewModel)DataContext).InitializePluginCmd.Execute(null);
        }
    }
}
