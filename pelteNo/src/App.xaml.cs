/*
 * Starts the WPF application: it opens the logger, runs the component pre-initialization, and only
 * if that succeeds creates the main window, binds its view model and shows it; on exit it closes
 * the logger.
 */
using System.Windows;
using pelteNo.Utility;

namespace pelteNo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region [ OVERRIDE ]

        //-------------------------------------------------------------------
        // OnStartup
        //-------------------------------------------------------------------
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Logger 
            pelteNo.Utility.Logger.InitLogger();

            //Module Initialize
            if (!MngdComponent.Instance.PreInitialize())
            {
                // A failed pre-initialization ends the application with exit code 1 before any
                // window exists.
                Shutdown(1);
                // Shutdown does not stop this method, so without the return the window would still
                // be built and shown.
                return;
            }

            // MainWindow
            MainWindow mainWindow = new MainWindow();

            // ViewModel
            MainWindowViewModel mainWindowViewModel = new MainWindowViewModel();
            // The view model is assigned before Show, so bindings resolve against it from the
            // first display.
            mainWindow.DataContext = mainWindowViewModel;

            mainWindow.Show();
        }

        //-------------------------------------------------------------------
        //  OnExit: the log is closed as the application ends.
        //-------------------------------------------------------------------
        protected override void OnExit(ExitEventArgs e)
        {
            // 로그 저장
            pelteNo.Utility.Logger.CloseLogger();
            base.OnExit(e);
        }

        #endregion // #region OVERRIDE

    }
}
