/*
 * Runs a form-post sign-in inside a hosted Windows Forms browser and reports the outcome to the
 * SAMLViewModel in its DataContext. On Loaded the page hands the view model
 * NavigationRequestHandler, which rebuilds the browser and posts the supplied data to the URL.
 * Navigation events then mark errors. Once the view model's URLResult page loads with a status
 * element reading Success, the user and cookie values are parsed from the cookie for the view
 * model's URL. Every ending, success or failure, goes through PopOutSAMLPage, which freezes a
 * screenshot over the browser area, disposes the browser, clears the cache and calls
 * SAMLFlowCompleted. A trust prompt raised through WindowsInterop is shown as a modal
 * SecurityAlert, and a change of the app's exit-warning flag can close that prompt and end the
 * flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using VIAPluginBridge;
using pelteNo.Utility;

namespace pelteNo.View
{
    /// <summary>
    /// Interaction logic for SAMLPage.xaml
    /// </summary>
    public partial class SAMLPage : UserControl
    {
        /// <summary>
        /// Mirrors ViaAppState.ShowAppExitWarning through the one-way binding set in the
        /// constructor, so that changes reach OnShowExitWarning.
        /// </summary>
        public bool bShowExitWarning
        {
            get { return (bool)GetValue(bShowExitWarningProperty); }
            set { SetValue(bShowExitWarningProperty, value); }
        }

        public static readonly DependencyProperty bShowExitWarningProperty =
           DependencyProperty.Register("bShowExitWarning",
                                        typeof(bool), typeof(SAMLPage),
                                       new UIPropertyMetadata(new PropertyChangedCallback(OnShowExitWarning)));

        /// <summary>
        /// Runs on each change of the bound value. It acts only when true arrives while a SAML
        /// sign-in is required and the trust prompt is blocked in ShowDialog. Closing the prompt
        /// makes ShowDialog return false, and the page is popped out with failure result 1.
        /// </summary>
        public static void OnShowExitWarning(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SAMLPage;
            var newValue = (bool)e.NewValue;

            if (ViaAppState.GetInstance.IsXAuthSAMLRequired)
            {
                if (control._isSecurityAlertOnTop && newValue == true)
                {
                    control.popup.Close();
                    control.PopOutSAMLPage(1, null, null);
                }
            }
        }
        private ANWebBrowser _anWebBrowser;
        private CookieReader _cReader;
        private WindowsFormsHost _host;
        /// <summary>
        /// Set by browser_NavigateError for a failed later page and cleared by
        /// _anWebBrowser_DocumentCompleted after the error page is written.
        /// </summary>
        private bool _pageLoadError;
        /// <summary>
        /// True only while the SecurityAlert modal is open, so OnShowExitWarning knows popup is
        /// live.
        /// </summary>
        private bool _isSecurityAlertOnTop = false;
        /// <summary>
        /// The prompt currently or last shown; OnShowExitWarning closes it only while
        /// _isSecurityAlertOnTop is true.
        /// </summary>
        private SecurityAlert popup;
        /// <summary>
        /// The URL last passed to Navigate; browser_NavigateError compares each failed URL against
        /// it exactly.
        /// </summary>
        private string _navigationUrl;
        // The view model this page set its handler on; DataContext may be gone by Unloaded.
        private SAMLViewModel _viewModel;

        public SAMLPage()
        {
            _cReader = new CookieReader();
            this.InitializeComponent();
            // Keeps the dependency property in step with the shared app state, so every change of
            // ShowAppExitWarning runs OnShowExitWarning.
            this.SetBinding(bShowExitWarningProperty, new Binding("ShowAppExitWarning")
            {
                Source = ViaAppState.GetInstance,
                Mode = BindingMode.OneWay
            });

        }

        /// <summary>
        /// Does nothing when no host exists, so it can run before every setup and on every pop-out.
        /// The host is taken out of the grid before it and the browser inside it are disposed.
        /// </summary>
        private void ReleaseBrowserControl()
        {
            if (_host != null)
            {
                Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, "Going to dispose the host and browser controll");
                grid1.Children.Remove(_host);
                _host.Dispose();
                _anWebBrowser.Dispose();
                _host = null;
            }
        }

        /// <summary>
        /// Each navigation gets a fresh host and browser. Any previous one is released first, and
        /// the mask is hidden so the live browser shows. The four event handlers are attached
        /// before any Navigate call. Context menu and drag-drop into the browser are turned off.
        /// </summary>
        private void SetupBrowserControl()
        {

            ReleaseBrowserControl();
            BrowserMask.Visibility = Visibility.Hidden;     

            Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, "Creating host and browser");
            _host = new WindowsFormsHost();
            _anWebBrowser = new ANWebBrowser();
            _host.Child = _anWebBrowser;
            grid1.Children.Add(_host);

            _anWebBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(browser_Navigated);
            _anWebBrowser.NavigateError += new WebBrowserNavigateErrorEventHandler(browser_NavigateError);
            _anWebBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(_anWebBrowser_DocumentCompleted);
            _anWebBrowser.ProgressChanged += new System.Windows.Forms.WebBrowserProgressChangedEventHandler(_anWebBrowser_ProgressChanged);
            _anWebBrowser.IsWebBrowserContextMenuEnabled = false;
            _anWebBrowser.AllowWebBrowserDrop = false;
            _cReader.ChangeUserAgent();
        }

        /// <summary>
        /// Drives the retry button's busy indicator from load progress. With MaximumProgress 100, a
        /// CurrentProgress of 100 clears it and 40 sets it. A zero in either value leaves it
        /// unchanged.
        /// </summary>
        void _anWebBrowser_ProgressChanged(object sender, System.Windows.Forms.WebBrowserProgressChangedEventArgs e)
        {
            if (e.MaximumProgress >  0 && e.MaximumProgress == e.CurrentProgress)
            {
                if (BtnRetry.IsOperationInProgress == true)
                {
                    BtnRetry.IsOperationInProgress = false;
                }
            }
            else if ((e.MaximumProgress > 0) && (e.CurrentProgress > 0))
            {
                if (BtnRetry.IsOperationInProgress == false)
                {
                    BtnRetry.IsOperationInProgress = true;
                }
            }
            
        }

        /// <summary>
        /// Called through the view model's NavigateHandler. It posts data, UTF-8 encoded, as a form
        /// body to url in a new browser. Any exception here, including a URL that Uri rejects, ends
        /// the flow through PopOutSAMLPage with result 1.
        /// </summary>
        private void NavigationRequestHandler(string url, string urlResult, string controller, string data)
        {
            try
            {
                SAMLViewModel vModel = this.DataContext as SAMLViewModel;
                Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, "Going to navigate");
                if (_anWebBrowser != null)
                {
                    Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, "Going to dispose the old browser");
                }

                SetupBrowserControl();
                // Clears an error state left from the previous attempt.
                vModel.IsPageError = false;

                Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, String.Format("Going to navigate to {0}", url));
                // Stored before Navigate so browser_NavigateError can tell a failure of this
                // top-level URL from a failure of a later page.
                _navigationUrl = url;
                byte[] byteData = System.Text.Encoding.UTF8.GetBytes(data);
                _anWebBrowser.Navigate(new Uri(url), String.Empty, byteData, "Content-Type: application/x-www-form-urlencoded");
                // Marked busy at once; _anWebBrowser_ProgressChanged clears it when progress
                // completes.
                BtnRetry.IsOperationInProgress = true;
            }
            catch (Exception e)
            {
                Logger.DebugPrint(LOG_LEVEL.ERROR, DEBUG_FLAGS.CLIENT, String.Format("Error - {0}", e.Message));
                PopOutSAMLPage(1, null, null);
            }
        }

        /// <summary>
        /// Hands this page's NavigationRequestHandler to the view model and keeps the view model so
        /// Unloaded can take the handler back. Subscribes to the trust-prompt hook, which Unloaded
        /// removes.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SAMLViewModel vModel = this.DataContext as SAMLViewModel;

            if (vModel != null)
            {
                _viewModel = vModel;
                vModel.NavigateHandler = new Action<string, string, string, string>(NavigationRequestHandler);
            }
            BtnRetry.IsOperationInProgress = false;
            WindowsInterop.SecurityAlertDialogHandler += WindowsInterop_SecurityAlertDialogHandler;

        }

        /// <summary>
        /// Fires after each document load. When browser_NavigateError has flagged a failed page,
        /// the document is replaced with a fixed error page holding a status element. The flag is
        /// then reset, so the error page is written once per failure.
        /// </summary>
        void _anWebBrowser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            if (_pageLoadError)
            {
                String errorHtmlData = "<html>" +
                                    "<head>" +
                                    "<title>SAML Test</title>" +
                                    "</head>" +
                                    "<body>" +
                                  "\t  Error: <div id=\"status\">Failed to load the page</div>" +
                                  "</body>" +
                                  "</html>";

                _anWebBrowser.DocumentText = errorHtmlData;
                _pageLoadError = false;
            }
        }

        /// <summary>
        /// Called through WindowsInterop for security dialogs, and its return value is the answer
        /// given back. Only DLGTYPES_TRUST shows a prompt; any other type returns true without
        /// asking. An exception while showing the prompt returns false.
        /// </summary>
        bool WindowsInterop_SecurityAlertDialogHandler(DLGTYPES param)
        {
            bool? DialogResult = true;

            try
            {

                if (param == DLGTYPES.DLGTYPES_TRUST)
                {
                    Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, String.Format("Going to show Security Alert PopUp"));

                    popup = new SecurityAlert();
                    popup.DataContext = ViaAppState.GetInstance;
                    popup.Owner = System.Windows.Application.Current.MainWindow;
                    popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // The flag brackets the blocking ShowDialog, so OnShowExitWarning closes the
                    // prompt only while it is open.
                    _isSecurityAlertOnTop = true;
                    // Returns false when the user picks No and also when the window is closed
                    // without a DialogResult, as OnShowExitWarning does.
                    DialogResult = popup.ShowDialog();
                    _isSecurityAlertOnTop = false;

                    Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, String.Format("User has responded with \"{0}\" option", DialogResult == true ? "Yes" : "No"));

                    // Not when OnShowExitWarning closed the prompt: it has popped the page out
                    // already, and that cleared IsXAuthSAMLRequired.
                    if (DialogResult == false && ViaAppState.GetInstance.IsXAuthSAMLRequired)
                    {
                        PopOutSAMLPage(1, null, null);
                    }

                }
            }
            catch (Exception e)
            {
                DialogResult = false;
                Logger.DebugPrint(LOG_LEVEL.ERROR, DEBUG_FLAGS.CLIENT, String.Format("Exception occured while handling Security Alert - {0}", e.Message));
            }
            return DialogResult.Value;
        }

        /// <summary>
        /// Logs the status and then the URL in 256-character pieces, so a 600-character URL is
        /// logged as 256, 256 and 88 characters. A failure of the exact URL this page navigated to
        /// ends the flow with result 1. A failure of any other URL leaves the flow open and marks
        /// the page as errored, so DocumentCompleted writes the error page.
        /// </summary>
        void browser_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            Logger.DebugPrint(LOG_LEVEL.ERROR, DEBUG_FLAGS.CLIENT, String.Format("Navigation failed. status - {0}", e.StatusCode));

            string urlString = e.Url;
            while (urlString.Length > 256)
            {
                Logger.DebugPrint(LOG_LEVEL.ERROR, DEBUG_FLAGS.CLIENT, String.Format("Navigation failed. url - {0}", urlString.Substring(0, 256)));
                urlString = urlString.Substring(256);
            }

            Logger.DebugPrint(LOG_LEVEL.ERROR, DEBUG_FLAGS.CLIENT, String.Format("Navigation failed.  url - {0}", urlString));

            SAMLViewModel vModel = this.DataContext as SAMLViewModel;

            if (vModel == null)
                return;

            if (_navigationUrl == e.Url) // comparing with exact URL Address Field value to find if the failure was due to IDP service down is reached 
            {
                PopOutSAMLPage(1, null, null);
            }
            else
            {
                _pageLoadError = true;
                _anWebBrowser.PageLoadError = true;
                vModel.IsPageError = true;
            }
        }

        /// <summary>
        /// Only the page whose address equals the view model's URLResult is examined; earlier pages
        /// in the chain pass through. The comparison is case-sensitive on the full string.
        /// </summary>
        void browser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            SAMLViewModel vModel = this.DataContext as SAMLViewModel;

            if (vModel == null)
                return;

            Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, String.Format("Navigated URL - {0}", e.Url));

            if (string.Compare(vModel.URLResult, _anWebBrowser.Url.ToString()) == 0)
            {

                Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, "Final SAML page loaded");

                System.Windows.Forms.HtmlDocument htmlDocument = _anWebBrowser.Document;
                if (htmlDocument.All["status"] != null)
                {
                    Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, "Found the status tag");

                    // Only the exact text Success counts. Any other status text, or a missing
                    // status element, keeps the page open with IsPageError set.
                    if (htmlDocument.All["status"].InnerText == "Success")
                    {
                        // The cookie is read for the view model's URL, not for the result page.
                        string cookie = _cReader.GetCookie(vModel.URL);

                        string user, pswd;
                        // A cookie lacking either expected name ends the flow with failure rather
                        // than passing on the "null" placeholders.
                        if(GetCookieUserDetails(cookie, out user, out pswd) == false )
                        {
                            PopOutSAMLPage(1, null, null);
                            return;
                        }

                        PopOutSAMLPage(0, user, pswd);
                    }
                    else
                    {
                        Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, "Authentication failed");
                        vModel.IsPageError = true;
                    }
                }
                else
                {
                    vModel.IsPageError = true;
                    Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, "May be status tag missing in the page. Failed to read the page.");
                }
            }
        }

        /// <summary>
        /// Parses two values from a cookie string. It returns false, with both outs left as the
        /// text "null", when sso_user= or ", sso_cookie=" is absent, and it expects sso_user=
        /// before the last ", sso_cookie=". For "sso_user=u1, sso_cookie=abc=; VIA_SESSION=xyz" the
        /// user spans 11 - 0 - 9 = 2 characters, giving u1. The remainder from index 24 is "abc=;
        /// VIA_SESSION=xyz", and the tag found at index 4 cuts pswd to abc=.
        /// </summary>
        private bool GetCookieUserDetails(string cookie, out string user, out string pswd)
        {
            user = "null";
            pswd = "null";
            //Check if cookie has the parameters we expect
            if (cookie.Contains("sso_user=") == false || cookie.Contains(", sso_cookie=") == false)
                return false;
            
            //Extract user name
            int sso_user_index = cookie.IndexOf("sso_user=");
            // LastIndexOf makes the user value run up to the final ", sso_cookie=", even if an
            // earlier one appears inside it.
            int sso_cookie_index = cookie.LastIndexOf(", sso_cookie=");
            int userCharNum = sso_cookie_index - sso_user_index - "sso_user=".Length;
            user = cookie.Substring( sso_user_index + "sso_user=".Length, userCharNum);

            //Extracting the password may be more complicated. We don't know what the cookie will
            //look like. We know it is encoded so we assume it can include ";" and "=" chars
            //Problem is that after the cookie there may be additional tags such as "VIA_SESSION"
            //thus in those cases we need to strip such tags.
            string trailingCookieStr;
            trailingCookieStr = cookie.Substring(sso_cookie_index + ", sso_cookie=".Length);
            //Do previous structure in a way that is robust to extraneous tags such as VIA_SESSION
            int extraneousStringStartIndex =  trailingCookieStr.IndexOf("; VIA_SESSION=");
            // A tag at index 0 is not stripped, so pswd is then the whole remainder.
            if( extraneousStringStartIndex > 0 )
                pswd = trailingCookieStr.Substring( 0, extraneousStringStartIndex );
            else //cookie is clean, has no traling VIA_SESSION tag
                pswd = trailingCookieStr;
            return true;
                
        }

        /// <summary>
        /// Result 0 with user and password marks success; this page passes 1 with nulls for every
        /// failure. A still image of the browser area is put on BrowserMask before the browser is
        /// disposed, so the area keeps showing the last page. IsXAuthSAMLRequired is cleared last,
        /// which stops OnShowExitWarning and the trust-prompt handler from popping out a second
        /// time. It throws when DataContext holds no SAMLViewModel.
        /// </summary>
        private void PopOutSAMLPage(int result, String user, String password)
        {

            // Gives the screen coordinates of the grid's top-left corner, and grid1.Width and
            // Height give the size. A grid at (100, 50) that is 400 by 300 is copied from (100,
            // 50) to (500, 350).
            Point location = grid1.PointToScreen(new Point(0, 0));
            BrowserMask.Source = CopyScreen((int)location.X, (int)location.Y,
                                    (int)(location.X + grid1.Width), (int)(location.Y + grid1.Height));

            BrowserMask.Visibility = Visibility.Visible;
            ReleaseBrowserControl();

            _cReader.ClearCache();

            SAMLViewModel vModel;
            if ((vModel = this.DataContext as SAMLViewModel) != null)
            {
                vModel.SAMLFlowCompleted(result, user, password);
            }
            else
            {
                throw new Exception("DataContext is null");
            }


            Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, "Going to pop out the SAML page");
            ViaAppState.GetInstance.IsXAuthSAMLRequired = false;
        }

        /// <summary>
        /// Cancel ends the flow with failure result 1.
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.CLIENT, "User has clicked on cancel button.");
            PopOutSAMLPage(1, null, null);
            return;
        }

        /// <summary>
        /// Removes the trust-prompt hook. A delegate compares equal to one built from the same
        /// method and target, so the check matches only while NavigateHandler still points at this
        /// page's handler.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            WindowsInterop.SecurityAlertDialogHandler -= WindowsInterop_SecurityAlertDialogHandler;
            // The handler is taken back unless a newer page has already set its own.
            if (_viewModel != null && _viewModel.NavigateHandler == new Action<string, string, string, string>(NavigationRequestHandler))
            {
                _viewModel.NavigateHandler = null;
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Copies the screen rectangle from (left, top) to (right, bottom) into a 32-bit ARGB
        /// bitmap of width right - left and height bottom - top. It then converts that bitmap to a
        /// WPF BitmapSource through a GDI handle.
        /// </summary>
        private BitmapSource CopyScreen(int left, int top, int right, int bottom)
        {
            using (System.Drawing.Bitmap screenshot = new System.Drawing.Bitmap(right - left, bottom - top, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(screenshot))
                {
                    graph.CopyFromScreen(left, top, 0, 0, screenshot.Size);
                    // GetHbitmap creates a GDI bitmap handle that the Bitmap and Graphics
                    // disposals do not cover, so it is deleted once the copy is made.
                    IntPtr hBitmap = screenshot.GetHbitmap();
                    try
                    {
                        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        DeleteObject(hBitmap);
                    }
                }
            }
        }
         /// <summary>
         /// Only switches the busy indicator on; _anWebBrowser_ProgressChanged turns it off when a
         /// load completes.
         /// </summary>
         private void BtnRetry_Click(object sender, RoutedEventArgs e)
         {
             BtnRetry.IsOperationInProgress = true;
         }
    }
}
