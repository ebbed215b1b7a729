/*
 * Coordinates the main window: it builds the list of page view models, registers itself with the
 * shared ViaAppState singleton as the page manager, and turns UI commands into calls on the
 * visible page, the app state or the MngdComponent singleton. Each command object is built by its
 * property getter on first read and then cached. The engine reports start-up progress through the
 * InitStateResponse callback set in the constructor, which maps the status text to a VPN state and
 * switches to the VPN status page. PIN, internet-error and session-ending events are forwarded to
 * the engine as numeric or enum codes.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;
using pelteNo.Utility;
using pelteNo.View;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using VIAPluginBridge;

namespace pelteNo
{
    /// <summary>
    /// MainWindowViewModel
    /// </summary>
    public class MainWindowViewModel : PropertyChangeNotifier, IViewModelManager
    {
        #region Fields
        /// <summary>
        /// Backing fields for the bindable commands; each stays null until its property getter
        /// first builds it, and a setter may replace it.
        /// </summary>
        private ICommand _initializePluginCmd;

        private ICommand _leftBtnCmd;

        private ICommand _InternetErrCmd;

        private ICommand _exitAppCmd;

        private ICommand _exitWarningCmd;

        private ICommand _errorWarningPopUpCloseCmd;

        private ICommand _SettingsTab;

        private IPageViewModel _currentPage;

        private IPageViewModel _settingsPage;

        private ISettingPage _settingPageController;

        /// <summary>
        /// Filled on the first read of AppStatusForSystemTray that finds a VPN status page in the
        /// list, then reused.
        /// </summary>
        private ISystemTrayAppStatus _appStatusForSystemTray;

        private IViaPlugin _viaPlugin;
        /// <summary>
        /// Engine-side singleton; it receives plugin start-up, PIN, internet-error and system-state
        /// calls, and sends init status back through InitStateResponse.
        /// </summary>
        private MngdComponent mngdComp;

        private PropertyChangedEventHandler propertyChanged;
        private UserProfile _userProfile;

        /// <summary>
        /// Created in InitializeViewModel; GetPage, SendMessage and the tray status lookup all
        /// search this list, and the first match wins.
        /// </summary>
        private List<IPageViewModel> _viewModels;

        private bool _isSettingsOpen;

        private bool _showSettings;

        private bool showErrMsg;

        private string _currentPageName;

        private string _leftButtonName;

        private string _RightBtnName;

        private string _Right2BtnName;

        private string _LastLogonTime;

        private string errMsg;

        private ICommand _pinOkCmd;

        private ICommand _pinCancelCmd;

        /// <summary>
        /// Shared ViaAppState singleton; commands read and write its flags (PIN prompt, exit
        /// warning, internet error) directly.
        /// </summary>
        private ViaAppState _appState;

        public Action<object> ExecuteLeftCmd;

        public Action<object> ExecuteRightCmd;
        #endregion

        #region Properties

        #region ViaAppState
        /// <summary>
        /// Commands and handlers act on the _appState field, so a value assigned here is the one
        /// later commands change.
        /// </summary>
        public ViaAppState AppState
        {
            get
            {
                
                return _appState;
            }
            set
            {
                _appState = value;
            }
        }
        #endregion

        #region UserProfile

        public UserProfile UserProfile
        {
            get
            {
                return _userProfile;
            }
            set
            {
                _userProfile = value;
            }
        }
        #endregion

        #region ViewModelList

        /// <summary>
        /// Returns the live list rather than a copy, so a caller that adds or removes pages changes
        /// what GetPage and SendMessage find.
        /// </summary>
        public List<IPageViewModel> ViewModelsList
        {
            get
            {
                return _viewModels;
            }
        }
        #endregion

        #region Commands
        public ICommand ErrorWarningPopUpCloseCmd
        {
            get
            {
                // Built on first read and cached so every binding gets the same instance;
                // assigning null through the setter makes the next read build the default command
                // again.
                if (_errorWarningPopUpCloseCmd == null)
                {
                    _errorWarningPopUpCloseCmd = new DelegateCommand(p =>
                    {
                        _appState.CloseErrMessage();
                    });
                }

                return _errorWarningPopUpCloseCmd;
            }
            set
            {
                _errorWarningPopUpCloseCmd = value;
            }
        }

        public ICommand SettingsTab
        {
            get
            {
                if (_SettingsTab == null)
                {
                    _SettingsTab = new DelegateCommand(p =>
                    {
                        // The settings tab runs the visible page's right-button action, not a
                        // fixed settings page.
                        OnCommand();
                    });
                }


                return _SettingsTab;
            }
            set
            {
                _SettingsTab = value;
            }
        }

        public ICommand ExitAppCmd
        {
            get
            {
                if (_exitAppCmd == null)
                {
                    _exitAppCmd = new DelegateCommand(p =>
                        {
                            // Only raises the exit warning; this command does not exit, and
                            // ExitWarningCmd with "Cancel" hides the warning again.
                            _appState.ShowAppExitWarning = true;
                        });
                }

                return _exitAppCmd;
            }
            set
            {
                _exitAppCmd = value;
            }
        }

        // Internet failure command
        public ICommand InternetErrContinueCmd
        {
            get
            {
                if (_InternetErrCmd == null)
                {
                    _InternetErrCmd = new DelegateCommand(p =>
                    {
                        // The parameter is cast to String, so a non-string parameter throws
                        // InvalidCastException, while null reaches the handler and is treated as
                        // cancel.
                        OnInternetErrCmd((String)p);
                    });
                }

                return _InternetErrCmd;
            }
            set
            {
                _InternetErrCmd = value;
            }
        }

        public ICommand ExitWarningCmd
        {
            get
            {
                if (_exitWarningCmd == null)
                {
                    _exitWarningCmd = new DelegateCommand(p =>
                    {
                        // Same cast rule as above; only the literal "Cancel" has an effect in
                        // OnExitWarningCmd.
                        OnExitWarningCmd((string)p);
                    });
                }

                return _exitWarningCmd;
            }
            set
            {
                _exitWarningCmd = value;
            }
        }

        public ICommand InitializePluginCmd
        {
            get
            {
                if (_initializePluginCmd == null)
                {
                    _initializePluginCmd = new DelegateCommand(p =>
                    {
                        // The parameter is expected to be the settings page; it is stored as the
                        // controller before the engine plugin starts.
                        InitializePlugin(p);
                    });
                }

                return _initializePluginCmd;
            }
            set
            {
                _initializePluginCmd = value;
            }
        }
        public ICommand LeftBtnCmd
        {
            get
            {
                if (_leftBtnCmd == null)
                {
                    _leftBtnCmd = new DelegateCommand(p =>
                    {
                        OnLeftBtnClick();
                    });
                }

                return _leftBtnCmd;
            }
            set
            {
                _leftBtnCmd = value;
            }
        }

        // pin
        public ICommand PinOKCmd
        {
            get
            {
                if (_pinOkCmd == null)
                {
                    _pinOkCmd = new DelegateCommand(p =>
                        {
                            // The parameter should be the PIN input control; anything else makes
                            // OnPinOkCmd do nothing.
                            OnPinOkCmd(p);
                        });                                   
                }

                return _pinOkCmd;
            }
            set
            {
                _pinOkCmd = value;
            }
        }

        // cancel
        public ICommand PinCancelCmd
        {
            get
            {
                if (_pinCancelCmd == null)
                {
                    _pinCancelCmd = new DelegateCommand(p =>
                        {
                            OnPinCancelCmd();
                        });
                }

                return _pinCancelCmd;
            }
            set
            {
                _pinCancelCmd = value;
            }
        }

        #endregion // Commands    

        #region Page Properties

        public ISettingPage SettingPageController
        {
            get
            {
                return _settingPageController;
            }

            set
            {
                _settingPageController = value;
            }
        }

        public IPageViewModel SettingsPage
        {
            get
            {
                return _settingsPage;
            }

            set
            {
                _settingsPage = value;
            }
        }

        public ISystemTrayAppStatus AppStatusForSystemTray
        {
            get
            {
                // FirstOrDefault yields null when no VPNStatusPageViewModel is present; null is
                // not cached, so the lookup repeats on the next read and finds a page added later
                // by InitializationResponse.
                if (_appStatusForSystemTray == null)
                    _appStatusForSystemTray =
                        (_viewModels.FirstOrDefault(vm => vm is VPNStatusPageViewModel) as VPNStatusPageViewModel);

                return _appStatusForSystemTray;
            }
        }

        #endregion

        public IPageViewModel GetPage(ViaPages pageId)
        {
            // List.Find returns the first page with a matching PageID, or null when none matches.
            // The SettingsViewModel kept in _settingsPage is a separate instance from the one in
            // the list, so this lookup never returns it.
            return _viewModels.Find((vm) => (vm.PageID == pageId));
        }

        #region Properties
        public string CurrentPageName
        {
            get
            {
                return _currentPageName;
            }

            set
            {
                _currentPageName = value;
                // The name passed to OnPropertyChanged must match the property name exactly or
                // bound controls won't refresh; the other setters below follow the same rule.
                OnPropertyChanged("CurrentPageName");
            }
        }

        public string ErrMsg
        {
            get
            {
                return errMsg;
            }

            set
            {
                errMsg = value;
                OnPropertyChanged("ErrMsg");
            }
        }

        public string LeftButtonName
        {
            get
            {
                return _leftButtonName;
            }

            set
            {
                _leftButtonName = value;
                OnPropertyChanged("LeftButtonName");
            }
        }

        public string RightBtnName
        {
            get
            {
                return _RightBtnName;
            }

            set
            {
                _RightBtnName = value;
                OnPropertyChanged("RightBtnName");
            }
        }

        public string Right2BtnName
        {
            get
            {
                return _Right2BtnName;
            }

            set
            {
                _Right2BtnName = value;
                OnPropertyChanged("Right2BtnName");
            }
        }

        public string LastLogonTime
        {
            get
            {
                return _LastLogonTime;
            }

            set
            {
                _LastLogonTime = value;
                OnPropertyChanged("LastLogonTime");
            }
        }

        public bool ShowErrMsg
        {
            get
            {
                return showErrMsg;
            }

            set
            {
                showErrMsg = value;
                OnPropertyChanged("ShowErrMsg");
            }
        }

        public bool ShowSettings
        {
            get
            {
                return _showSettings;
            }

            set
            {
                _showSettings = value;
                OnPropertyChanged("ShowSettings");
            }
        }

        public bool IsSettingsOpen
        {
            get
            {
                return _isSettingsOpen;
            }

            set
            {
                _isSettingsOpen = value;
                OnPropertyChanged("IsSettingsOpen");
            }
        }
        #endregion

        private void OnLeftBtnClick()
        {
            // Forwards to the page the app state marks as visible; a null CurrentVisiblePage
            // throws NullReferenceException before anything is logged.
            AppState.CurrentVisiblePage.OnLeftCmd();
            Logger.DebugPrint(LOG_LEVEL.CALLTRACE, DEBUG_FLAGS.ANUI_TRACE, "On left button command");
        }

        private void OnCommand()
        {
            AppState.CurrentVisiblePage.OnRightCmd();
        }

        private void OnInternetErrCmd(String parameter)
        {
            Logger.DebugPrint(LOG_LEVEL.CALLTRACE, DEBUG_FLAGS.ANUI_TRACE, string.Format("On Internet Err Command - {0}", parameter));

            // Starts at 1 so anything other than "Continue" counts as cancel: "Continue" sends 0,
            // while "Cancel", null or e.g. "Retry" send 1.
            int response = 1;
            switch (parameter)
            {
                case "Continue":
                    response = 0;
                    break;

                case "Cancel":
                    response = 1;
                    break;
            }

            // on Internet err both ui or cli will be dialog mode. so it needs to callback for cli and ui

            mngdComp.OnInternetErrResponse(response);
            // The internet-error flag is cleared only after the engine has been given the
            // response.
            _appState.InternetError = false;
        }

        private void OnPinCancelCmd()
        {
            // Cancel sends code 1 with a one-space PIN, then hides the prompt and clears its
            // message, the same cleanup the OK path does.
            mngdComp.OnUserPin(1, " ");
            _appState.IsPinRequired = false;  
            _appState.strMsg = null;            
        }

        private void OnPinOkCmd(object parameter)
        {
            string unsecurePin = "";

            IGetPassword pinBox = parameter as IGetPassword;
            // When the parameter is not an IGetPassword, nothing is sent and the PIN prompt stays
            // open.
            if (pinBox != null)
            {
                SecureString pass = pinBox.Password;
                // An empty password leaves the PIN as "" and still sends code 0, so an empty OK
                // counts as a submitted PIN.
                if (pass.Length > 0)
                {
                    unsecurePin = ConvertToUnsecureString(pass);
                }
                // The box is cleared only after the PIN has been copied into a plain string, so
                // the copy sent below is unaffected.
                pinBox.ClearContents();

                mngdComp.OnUserPin(0, unsecurePin);
                _appState.IsPinRequired = false; 
                _appState.strMsg = null;                
            }
        }

        #region Constructors
        public MainWindowViewModel()
        {
            
            _appState = ViaAppState.GetInstance;
            // The app state finds the pages through this view model.
            _appState.ViewModelManager = this;

            _userProfile = UserProfile.GetInstance;
            mngdComp = MngdComponent.Instance;

            // Assigning replaces any earlier handler on the engine singleton; the engine calls it
            // with a status string, which is cast to String and handled by InitializationResponse.
            mngdComp.InitStateResponse = (p) => { InitializationResponse((String)p); };
            InitializeViewModel();
            _isSettingsOpen = false;
            // A settings view model of its own, separate from the SettingsViewModel added to the
            // page list.
            _settingsPage = new SettingsViewModel(this);

            _showSettings = false;

            // The initializing page is shown first; InitializationResponse later switches to the
            // VPN status page.
            _appState.ShowPage(ViaPages.PageInit, false);
            _appState.RightBtnName = "Setting";

            
            // SessionEnding is a static event, so it holds a reference to this view model for as
            // long as the handler stays attached.
            SystemEvents.SessionEnding += new SessionEndingEventHandler(App_SessionEnding);
           

            #region test data
            Logger.DebugPrint(LOG_LEVEL.CALLTRACE, DEBUG_FLAGS.ANUI_TRACE, "Initialized");
            Logger.DebugPrint(LOG_LEVEL.CALLTRACE, DEBUG_FLAGS.ANUI_TRACE, string.Format("Testing parameter-{0}", 10));
            #endregion
        }
        #endregion

        public IPageViewModel CurrentPage
        {
            get
            {
                return _currentPage;
            }

            set
            {
                // Notifies only when a different page object is assigned; assigning the same page
                // again raises no event.
                if (_currentPage != value)
                {
                    _currentPage = value;
                    OnPropertyChanged("CurrentPage");
                }
            }
        }

        void InitializeViewModel()
        {
            // Order matters: the first entry is the initializing page, also made CurrentPage, and
            // lookups by type or PageID return the first match.
            _viewModels = new List<IPageViewModel>();

            CurrentPage = new InitializingViewModel(this);
            _viewModels.Add(CurrentPage);
            _viewModels.Add(new VPNStatusPageViewModel(this));
            _viewModels.Add(new DwnldProfWebAuthViewModel(this));
            _viewModels.Add(new SettingsViewModel(this));
            _viewModels.Add(new VPNProfilePropertyViewModel(this));
            _viewModels.Add(new ProfileCertificateViewModel(this));
            _viewModels.Add(new ProfileSelectionViewModel(this));
            _viewModels.Add(new CertificateSelectionViewModel(this));
            _viewModels.Add(new BannerPageViewModel(this));
            _viewModels.Add(new MultiControllerViewModel(this));
            _viewModels.Add(new ControllerAddEditPageViewModel(this));
            _viewModels.Add(new XAuthPageViewModel(this));
            _viewModels.Add(new SAMLViewModel(this));
            // Runs after the pages are built; it only sets IsAppAlwaysMinimized on the app state.
            ReadRegForAlwaysMinimizeKey();
        }

        void ReadRegForAlwaysMinimizeKey()
        {
            // The key path under HKEY_CURRENT_USER uses the CompanyName from the executing
            // assembly's file version info; e.g. CompanyName "X" gives SOFTWARE\X\VIA.
            string RegistryKeyPath = @"SOFTWARE\" +
                System.Diagnostics.FileVersionInfo.GetVersionInfo
                    (System.Reflection.Assembly.GetExecutingAssembly().Location).CompanyName
                + @"\VIA";

            Logger.DebugPrint(LOG_LEVEL.CALLTRACE, DEBUG_FLAGS.ANUI_TRACE,
            string.Format("ReadRegForAlwaysMinimizeKey: Going to read alwayminimize reg key - {0}", RegistryKeyPath));
            // OpenSubKey returns null when the key does not exist, and then IsAppAlwaysMinimized
            // keeps its previous value; the using block disposes the key.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            {
                if (key != null)
                {
                    try
                    {
                        // A missing value yields the default 0; a DWORD comes back as int, so 1
                        // gives true and 0 or 2 give false, while a string or other stored type
                        // makes the cast throw, which is logged and leaves the flag unchanged.
                        int isAlwaysMinimize = (int)key.GetValue("AlwaysMinimize", 0);

                        ViaAppState.GetInstance.IsAppAlwaysMinimized = (isAlwaysMinimize == 1);
                        Logger.DebugPrint(LOG_LEVEL.CALLTRACE, DEBUG_FLAGS.ANUI_TRACE,
                           string.Format("ReadRegForAlwaysMinimizeKey: alwaysMinimize - {0}",
                           ViaAppState.GetInstance.IsAppAlwaysMinimized));
                    }
                    catch (Exception ex)
                    {
                        Logger.DebugPrint(LOG_LEVEL.CALLTRACE, DEBUG_FLAGS.ANUI_TRACE,
                                   string.Format("ReadRegForAlwaysMinimizeKey: Cought exemption - {0}", ex.Message));
                    }
                }
            }
        }

        void InitializePlugin(object parameter)
        {
            // The as cast stores null for any other parameter type, replacing a controller set
            // earlier, and the plugin is initialized either way.
            _settingPageController = parameter as ISettingPage;

            mngdComp.InitializePlugin();
        }

        void OnExitWarningCmd(string parameter)
        {
            // Only "Cancel" hides the warning; any other value leaves it shown.
            if (parameter == "Cancel")
            {
                _appState.ShowAppExitWarning = false;
            }
        }

        void InitializationResponse(String response)
        {
            // Makes sure a VPN status page exists; the list built in the constructor already holds
            // one, so a new one is added only if it was removed.
            IPageViewModel vpnPage = _viewModels.FirstOrDefault(vm => vm is VPNStatusPageViewModel);
            if (vpnPage == null)
            {
                vpnPage = new VPNStatusPageViewModel(this);
                _viewModels.Add(vpnPage);
            }

            // Matches the engine's status text exactly; e.g. "VPN tunnel is up" sets AS_CONNECTED,
            // and any unlisted text leaves VpnState unchanged but still switches to the VPN status
            // page below.
            switch(response)
                {
                    case "Download Profile":
                        ViaAppState.GetInstance.VpnState = APPLICATION_STATE.AS_NOPROFILE;
                        break;
                    case "Launching Profi":
                        ViaAppState.GetInstance.VpnState = APPLICATION_STATE.AS_CONNECTING;
                        break;
                    case "VPN tunnel is up":
                        ViaAppState.GetInstance.VpnState = APPLICATION_STATE.AS_CONNECTED;
                        break;
                    case "Disconnected":
                        ViaAppState.GetInstance.VpnState = APPLICATION_STATE.AS_DISCONNECTED;
                        break;
                }

            // Both CurrentPage and the app state's visible page are switched to the VPN status
            // page.
            CurrentPage = vpnPage;
            
            _appState.ShowPage(ViaPages.PageVPNStatus, false);
        }

        void App_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            Logger.DebugPrint(LOG_LEVEL.CALLTRACE, DEBUG_FLAGS.ANUI_TRACE, string.Format("Session State Changed - {0}", e.Reason));

            // Only logoff and shutdown are forwarded to the engine; other end reasons are logged
            // and ignored.
            switch (e.Reason)
            {
                // On logoff and on shutdown the engine is told to clean up; neither is cancelled.
                case SessionEndReasons.Logoff:
                       // Grab the cancel property from event args object
                    // 'false' = let the logoff go on
                    e.Cancel = false;                    
                    Logger.DebugPrint(LOG_LEVEL.CALLTRACE, DEBUG_FLAGS.ANUI_TRACE, string.Format("Setting Application Session Ending to :{0}", e.Cancel)); 

                    // if windows is close indicate the user logoff so, that we could clean the gui process
                    mngdComp.OnSystemStateChange(SYSTEM_STATE_CHANGE_MANAGED.SESSION_LOGOFF);
                    break;

                // Shutdown does not touch e.Cancel, so this handler never holds the shutdown back.
                case SessionEndReasons.SystemShutdown:
                    // if system is going to shutdown then we can clean the old process gui and cli both.                    
                    mngdComp.OnSystemStateChange(SYSTEM_STATE_CHANGE_MANAGED.SYSTEM_SHUTDOWN);
                    break;
            }
        }

        string ConvertToUnsecureString(SecureString securePassword)
        {
            // A null SecureString gives an empty string without touching unmanaged memory.
            if (securePassword == null)
            {
                return string.Empty;
            }

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                // The SecureString is decrypted into an unmanaged buffer and copied into a managed
                // string; the finally block zeroes and frees that buffer even if the copy throws,
                // leaving only the managed copy.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        #endregion

        #region Method

        public void SendMessage(ViaPages pageId, View.ViewModelMessage message)
        {
            // GetPage returns null for an unknown page id, so this call throws
            // NullReferenceException in that case.
            GetPage(pageId).ReceiveMessage(message);
        }

        #endregion
    }
}
