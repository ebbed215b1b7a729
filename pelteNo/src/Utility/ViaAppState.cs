/*
 * Keeps one shared object holding what the engine last reported and what the main window shows,
 * with property-change notifications for bindings. Navigation keeps the visible page plus a stack
 * of the pages pushed beneath it. ShowPage replaces the visible page and can drop the stack,
 * PushPage stacks the visible page under a new one, and PopPage brings it back. Each change copies
 * the page's title and button names into the properties the window binds, then calls the
 * transition delegate the window assigned, if there is one. Errors from the engine or from the GUI
 * are logged and shown through ErrMsg and ShowErrMsg.
 */
using System;
using System.Collections.Generic;
using System.IO;
using pelteNo.View;
using VIAPluginBridge;

namespace pelteNo.Utility
{
    /// <summary>
    /// The application's shared state: the VPN and network state the engine reports, the prompts
    /// the main window shows, and the page on screen. Pages are found through the
    /// IViewModelManager and shown through the transitions the main window hands in; it names no
    /// WPF type, so without a window only the state changes.
    /// </summary>
    public class ViaAppState : PropertyChangeNotifier
    {
        #region Fields
        /// <summary>
        /// Created on the first GetInstance read.
        /// </summary>
        private static ViaAppState _instance;

        // The pages beneath the visible one, pushed over each other.
        private Stack<IPageViewModel> _pageStack = new Stack<IPageViewModel>();
        private IPageViewModel _currentVisiblePage;

        /// <summary>
        /// Stays AS_INVALID until the engine reports a state, and ClearVPNProfiles sets it back to
        /// that.
        /// </summary>
        private APPLICATION_STATE _vpnState = APPLICATION_STATE.AS_INVALID;
        private NETWORK_TRUSTINESS _networkType;
        private NET_TUNNEL_TYPE _tunnelType;
        private SECURITY_TYPE _securityType;
        private ViaPluginState _pluginState;

        private string _leftBtnName;
        private string _rightBtnName;
        private string _pageName;
        private string _errMsg;
        private bool _showErrMsg;
        private bool _showAppExitWarning;
        private bool _isPinRequired;
        private string _strMsg;
        private bool _internetError;
        private bool _isXAuthSAMLRequired;
        private bool _isAppAlwaysMinimized;
        private bool _isRefreshProfileInProgress;
        #endregion

        #region Page transitions the main window hands in
        /// <summary>
        /// ShowPage calls ShowReversePageHandler when it clears the stack and ShowPageHandler
        /// otherwise, PushPage calls PushPageHandler, and PopPage calls PopPageHandler, which is
        /// passed no page.
        /// </summary>
        public Action<object> ShowPageHandler;
        public Action<object> ShowReversePageHandler;
        public Action<object> PushPageHandler;
        public Action PopPageHandler;
        /// <summary>
        /// Called with null after the stack has been emptied.
        /// </summary>
        public Action<Action<object>> ClearPageStackHandler;
        #endregion

        private ViaAppState()
        {
            // Connecting and disconnecting are allowed by default; IsSettingLockedDown starts
            // false.
            AllowUserToConnect = true;
            AllowUserToDisconnect = true;
        }

        public static ViaAppState GetInstance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ViaAppState();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Must be set before ShowPage or PushPage runs, because both look pages up through it
        /// without checking for null.
        /// </summary>
        public IViewModelManager ViewModelManager { get; set; }

        #region State
        public APPLICATION_STATE VpnState
        {
            get { return _vpnState; }
            set { _vpnState = value; OnPropertyChanged("VpnState"); }
        }

        public NETWORK_TRUSTINESS NetworkType
        {
            get { return _networkType; }
            set { _networkType = value; OnPropertyChanged("NetworkType"); }
        }

        public NET_TUNNEL_TYPE TunnelType
        {
            get { return _tunnelType; }
            set { _tunnelType = value; OnPropertyChanged("TunnelType"); }
        }

        public SECURITY_TYPE SecurityType
        {
            get { return _securityType; }
            set { _securityType = value; OnPropertyChanged("SecurityType"); }
        }

        public ViaPluginState PluginState
        {
            get { return _pluginState; }
            set { _pluginState = value; OnPropertyChanged("PluginState"); }
        }

        public bool IsAppAlwaysMinimized
        {
            get { return _isAppAlwaysMinimized; }
            set { _isAppAlwaysMinimized = value; OnPropertyChanged("IsAppAlwaysMinimized"); }
        }

        public bool IsRefreshProfileInProgress
        {
            get { return _isRefreshProfileInProgress; }
            set { _isRefreshProfileInProgress = value; OnPropertyChanged("IsRefreshProfileInProgress"); }
        }

        public bool AllowUserToConnect { get; set; }
        public bool AllowUserToDisconnect { get; set; }
        public bool IsSettingLockedDown { get; set; }
        public string ProfileControllerUrl { get; set; }
        #endregion

        #region Main window
        public IPageViewModel CurrentVisiblePage
        {
            get { return _currentVisiblePage; }
            // The setter is private, so only the navigation methods below change the visible page.
            private set { _currentVisiblePage = value; OnPropertyChanged("CurrentVisiblePage"); }
        }

        public string LeftBtnName
        {
            get { return _leftBtnName; }
            set { _leftBtnName = value; OnPropertyChanged("LeftBtnName"); }
        }

        public string RightBtnName
        {
            get { return _rightBtnName; }
            set { _rightBtnName = value; OnPropertyChanged("RightBtnName"); }
        }

        public string PageName
        {
            get { return _pageName; }
            set { _pageName = value; OnPropertyChanged("PageName"); }
        }

        public string ErrMsg
        {
            get { return _errMsg; }
            set { _errMsg = value; OnPropertyChanged("ErrMsg"); }
        }

        public bool ShowErrMsg
        {
            get { return _showErrMsg; }
            set { _showErrMsg = value; OnPropertyChanged("ShowErrMsg"); }
        }

        public bool ShowAppExitWarning
        {
            get { return _showAppExitWarning; }
            set { _showAppExitWarning = value; OnPropertyChanged("ShowAppExitWarning"); }
        }

        public bool IsPinRequired
        {
            get { return _isPinRequired; }
            set { _isPinRequired = value; OnPropertyChanged("IsPinRequired"); }
        }

        /// <summary>
        /// The engine's text for the PIN prompt.
        /// </summary>
        public string strMsg
        {
            get { return _strMsg; }
            set { _strMsg = value; OnPropertyChanged("strMsg"); }
        }

        public bool InternetError
        {
            get { return _internetError; }
            set { _internetError = value; OnPropertyChanged("InternetError"); }
        }

        public bool IsXAuthSAMLRequired
        {
            get { return _isXAuthSAMLRequired; }
            set { _isXAuthSAMLRequired = value; OnPropertyChanged("IsXAuthSAMLRequired"); }
        }
        #endregion

        #region Pages
        /// <summary>
        /// Shows the page in place of the visible one. bClearStack drops the pushed pages beneath,
        /// returning to a first-level page, and slides the other way.
        /// </summary>
        public void ShowPage(ViaPages pageId, bool bClearStack)
        {
            IPageViewModel page = ViewModelManager.GetPage(pageId);
            Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.DBG_UI, string.Format("Show page {0}, clear stack - {1}", pageId, bClearStack));
            if (bClearStack)
            {
                // The visible page and every stacked page lose their pushed mark before the stack
                // empties, so no page keeps the mark once it is no longer stacked.
                if (_currentVisiblePage != null)
                {
                    _currentVisiblePage.IsPagePushed = false;
                }
                foreach (IPageViewModel pushed in _pageStack)
                {
                    pushed.IsPagePushed = false;
                }
                _pageStack.Clear();
                if (ClearPageStackHandler != null)
                {
                    ClearPageStackHandler(null);
                }
            }
            // Example: PageVPNStatus is visible with PageSetting beneath it, and
            // ShowPage(PageVPNStatus, true) runs. The stack is emptied and the clear handler
            // called, but no transition runs.
            if (page == _currentVisiblePage)
            {
                return;
            }
            SetVisiblePage(page);
            // Clearing the stack returns to a first-level page, so that slide runs the reverse
            // way.
            Transit(bClearStack ? ShowReversePageHandler : ShowPageHandler, page);
        }

        /// <summary>
        /// Slides the page over the visible one, which PopPage shows again.
        /// </summary>
        public void PushPage(ViaPages pageId)
        {
            IPageViewModel page = ViewModelManager.GetPage(pageId);
            Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.DBG_UI, string.Format("Push page {0}", pageId));
            // With no visible page nothing is stacked, and a later PopPage finds the stack empty.
            if (_currentVisiblePage != null)
            {
                _pageStack.Push(_currentVisiblePage);
            }
            // The pushed mark is cleared by PopPage, or by ShowPage when it clears the stack.
            page.IsPagePushed = true;
            SetVisiblePage(page);
            Transit(PushPageHandler, page);
        }

        public void PopPage()
        {
            // An empty stack is only logged; the visible page stays as it is.
            if (_pageStack.Count == 0)
            {
                Logger.DebugPrint(LOG_LEVEL.ERROR, DEBUG_FLAGS.DBG_UI, "No page to pop");
                return;
            }
            // The leaving page loses its mark before the page beneath becomes visible again.
            _currentVisiblePage.IsPagePushed = false;
            SetVisiblePage(_pageStack.Pop());
            if (PopPageHandler != null)
            {
                PopPageHandler();
            }
        }

        private void SetVisiblePage(IPageViewModel page)
        {
            CurrentVisiblePage = page;
            LeftBtnName = page.LeftBtnName;
            RightBtnName = page.RightBtnName;
            PageName = page.Name;
        }

        private static void Transit(Action<object> transition, IPageViewModel page)
        {
            if (transition != null)
            {
                transition(page);
            }
        }
        #endregion

        #region Messages
        /// <summary>
        /// An error the engine reported.
        /// </summary>
        public void OnErrMessage(string message)
        {
            ShowErrMessage("Engine", message);
        }

        /// <summary>
        /// An error found by the GUI itself.
        /// </summary>
        public void OnErrMessageFromGui(string message)
        {
            ShowErrMessage("GUI", message);
        }

        private void ShowErrMessage(string source, string message)
        {
            // The source tag only reaches the log. A new error replaces the text of one already
            // shown.
            Logger.DebugPrint(LOG_LEVEL.ERROR, DEBUG_FLAGS.DBG_UI, string.Format("{0} error - {1}", source, message));
            ErrMsg = message;
            ShowErrMsg = true;
        }

        public void CloseErrMessage()
        {
            // Hides the banner before clearing its text.
            ShowErrMsg = false;
            ErrMsg = null;
        }
        #endregion

        /// <summary>
        /// The agent's own logo, installed beside the program.
        /// </summary>
        public string GetImageFilePath()
        {
            // Resolved against the program's base directory rather than the working directory: a
            // base of C:\App\ gives C:\App\Images\via_logo.png.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "via_logo.png");
        }
    }
}
