using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using pelteNo.Converter;
using pelteNo.Utility;

namespace pelteNo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// What the network's trust, and the plugin's state with the always-minimised setting, ask
        /// of the window.
        /// </summary>
        public static readonly DependencyProperty NetworkWindowStateProperty =
            DependencyProperty.Register("NetworkWindowState", typeof(WINDOW_STATE_CHANGE), typeof(MainWindow),
            new UIPropertyMetadata(WINDOW_STATE_CHANGE.WSC_NO_CHANGE, OnWindowStateChange));

        public static readonly DependencyProperty PluginWindowStateProperty =
            DependencyProperty.Register("PluginWindowState", typeof(WINDOW_STATE_CHANGE), typeof(MainWindow),
            new UIPropertyMetadata(WINDOW_STATE_CHANGE.WSC_NO_CHANGE, OnWindowStateChange));

        private System.Windows.Forms.NotifyIcon _trayIcon;
        private bool _isExiting;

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

            SetBinding(NetworkWindowStateProperty, new Binding("AppState.NetworkType") { Converter = new NetworkTypeVisibilityConverter() });
            MultiBinding pluginState = new MultiBinding { Converter = new WindowVisibilityConverter() };
            pluginState.Bindings.Add(new Binding("AppState.IsAppAlwaysMinimized"));
            pluginState.Bindings.Add(new Binding("AppState.PluginState"));
            SetBinding(PluginWindowStateProperty, pluginState);

            _trayIcon = new System.Windows.Forms.NotifyIcon();
            _trayIcon.Icon = Properties.Resources.antraylogo;
            // Click comes for every mouse button; only the left one acts.
            _trayIcon.MouseClick += (sender, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    ((MainWindowViewModel)DataContext).AppStatusForSystemTray.OnSystemTrayClick();
                }
            };
            appState.PropertyChanged += AppState_PropertyChanged;
            UpdateTrayIcon();
            _trayIcon.Visible = true;
        }

        private static void OnWindowStateChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MainWindow window = (MainWindow)d;
            switch ((WINDOW_STATE_CHANGE)e.NewValue)
            {
                case WINDOW_STATE_CHANGE.WSC_SHOW:
                    window.Show();
                    window.WindowState = WindowState.Normal;
                    window.Activate();
                    break;
                case WINDOW_STATE_CHANGE.WSC_HIDE:
                    window.Hide();
                    break;
            }
        }

        private void AppState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VpnState")
            {
                UpdateTrayIcon();
            }
        }

        /// <summary>
        /// The tooltip names what a click on the icon does in the current state.
        /// </summary>
        private void UpdateTrayIcon()
        {
            string tip = new TrayIconContentConverter().Convert(ViaAppState.GetInstance.VpnState, typeof(string), null, null) as string;
            _trayIcon.Text = tip ?? Title;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The engine is initialised once the window is up; its reply shows the status page.
            ((MainWindowViewModel)DataContext).InitializePluginCmd.Execute(null);
            // A hide asked before the window was first shown did nothing, so it is done now.
            if ((WINDOW_STATE_CHANGE)GetValue(PluginWindowStateProperty) == WINDOW_STATE_CHANGE.WSC_HIDE ||
                (WINDOW_STATE_CHANGE)GetValue(NetworkWindowStateProperty) == WINDOW_STATE_CHANGE.WSC_HIDE)
            {
                Hide();
            }
        }

        /// <summary>
        /// Closing the window asks first, as the Exit button does.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_isExiting)
            {
                e.Cancel = true;
                ((MainWindowViewModel)DataContext).ExitAppCmd.Execute(null);
            }
        }

        private void ExitConfirmed_Click(object sender, RoutedEventArgs e)
        {
            _isExiting = true;
            MngdComponent.Instance.ApplicationAboutToExit();
            Application.Current.Shutdown();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ViaAppState.GetInstance.PropertyChanged -= AppState_PropertyChanged;
            _trayIcon.Dispose();
        }
    }
}
