/*
 * Backs a page that sends a profile download request for the URL held in the shared UserProfile
 * singleton and reacts to the result by changing pages. DownloadCommand registers
 * DownloadProfileResponse as the status handler of the shared MngdComponent and then starts the
 * download. That response handler clears the busy flags and then either reports an error or
 * navigates, based on the operation type it receives. The IsDownloadRequestInProgress and
 * IsCancelRequestInProgress flags on UserProfile are the state shared between the two commands:
 * their can-execute checks read them, and the request and response paths set them. A small
 * converter maps a bool to Visible or Collapsed.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;

using VIAPluginBridge;
using pelteNo.Utility;

namespace pelteNo.View
{  
    /// <summary>
    /// Gets its profile, app state and managed component from singletons, so every instance reads
    /// and writes the same download state.
    /// </summary>
    class DwnldProfWebAuthViewModel : BasePageViewModel
    {
        private MngdComponent mngdComp;
        private UserProfile _userProfile;
        private PageVisibilityConverter _pageVisibility;
        private IGetPassword _passwordContainer;
        private string errMsg;
        private bool showErrMsg;
        private int _certSelectIndex;
        private ViaAppState _appState;

        private ICommand _downloadCmd;
        private ICommand _cancelCmd;

        public ViaAppState AppState
        {
            get { return _appState; }
            set { _appState = value; }
        }

        public ICommand CancelCmd
        {
            get
            {
                if ( this._cancelCmd == null )
                {
                    // Built on first read. The lambda casts the parameter to IPageViewModel, so a
                    // parameter of any other type throws. The command stays disabled while a
                    // cancel is pending.
                    this._cancelCmd = new DelegateCommand(
                        p => this.CancelCommand((IPageViewModel)p),
                        p=>!this._userProfile.IsCancelRequestInProgress );
                }
                return this._cancelCmd;
            }
            set
            {
                _cancelCmd = value;
            }
        }
        public ICommand DownloadCmd
        {
            get
            {
                if ( this._downloadCmd == null )
                {
                    // Disabled while a download is pending, so the request cannot be sent twice
                    // before a response clears the flag.
                    this._downloadCmd = new DelegateCommand(
                        p => this.DownloadCommand(p),
                        p=>!this._userProfile.IsDownloadRequestInProgress );
                }
                return this._downloadCmd;
            }
            set
            {
                _downloadCmd = value;
            }
        }
        /************************************************************************/
        /* Predefined url                                                       */
        /************************************************************************/
        public bool IsUrlPredefined
        {
            get
            {
                // SelectedControllerIndex of -1 means no controller is chosen; any index of 0 or
                // more counts as a predefined URL.
                return MultiProfileConfigContainer.Instance.SelectedControllerIndex > -1;
            }
            set
            {
                // The assigned value is ignored. Setting this only raises change notification, so
                // bindings read the getter again.
                OnPropertyChanged("IsUrlPredefined");
            }
        }
        public int CertSelectIndex
        {
            get
            {
                return _certSelectIndex;
            }
            set
            {
                _certSelectIndex = value;
                OnPropertyChanged("CertSelectIndex");
            }
        }
        public UserProfile UserProfile
        {
            get { return _userProfile; }
            set { _userProfile = value; }
        }
        public PageVisibilityConverter PageVisibility
        {
            get { return _pageVisibility; }
            set { _pageVisibility = value; }
        }
        public DwnldProfWebAuthViewModel( IViewModelManager vmManager )
            : base(vmManager)
        {
            _userProfile = UserProfile.GetInstance;
            _appState = ViaAppState.GetInstance;
            mngdComp = MngdComponent.Instance;
            showErrMsg = false;
            // -1 marks that no certificate is selected yet.
            _certSelectIndex = -1;
            // Lets the managed component ask this page to reset itself through ResetPage.
            mngdComp.ResetDownloadProfilePage = p =>
            {
                this.ResetPage( p );
            };
            // A change of controller selection raises the IsUrlPredefined notification, so
            // bindings pick up the new getter result.
            MultiProfileConfigContainer.Instance.SelectionIndexChangeDelegate += (o, p) =>
            {
                this.IsUrlPredefined = false;
            };
        }

        private void ResetPage( object p )
        {
        }
        private void DownloadCommand( object parameter )
        {
            // Null when the parameter is not an IGetPassword; in that case the response handler
            // does not clear any password.
            _passwordContainer = parameter as IGetPassword;

            Logger.DebugPrint( LOG_LEVEL.INFO, DEBUG_FLAGS.APR_COMMON,
                      string.Format( "User clicked download button with entries, url - {0}, user - {1}", _userProfile.VpnUrl, _userProfile.UserName ) );
            // An empty URL only shows a message. No request is sent and the busy flag is not set.
            if ( string.IsNullOrEmpty( this._userProfile.VpnUrl ) )
            { _appState.OnErrMessageFromGui( "Please enter the url" ); return; }

            // Set before the request so the Download button is disabled at once;
            // DownloadProfileResponse clears it.
            this._userProfile.IsDownloadRequestInProgress = true;
            // Replaces any earlier handler, so only the latest request's responses reach this view
            // model.
            mngdComp.UserProfileStatusHandler = ( p1, p2, p3 ) =>
            {
                DownloadProfileResponse( p1, p2, p3 );
            };
            // The second and third arguments are passed as empty strings.
            mngdComp.DownloadProfile( this.UserProfile.VpnUrl, "", "", this.UserProfile.Profile,
                                    this.UserProfile.AuthType, this.UserProfile.EncodeType,
                                    this.UserProfile.CertFilteringCriteria, this.UserProfile.CertAuthPort );
        }
        private void CancelCommand( IPageViewModel downloadPage )
        {
            // While a download is running, Cancel asks the component to stop and sets the cancel
            // flag, which disables the button until a response resets it. Otherwise it clears the
            // controller selection and the profile fields.
            if ( _userProfile.IsDownloadRequestInProgress )
            {
                mngdComp.CancelDownloadProfile();
                Logger.DebugPrint( LOG_LEVEL.INFO, DEBUG_FLAGS.APR_COMMON, "User cancelled the download profile operation" );
                _userProfile.IsCancelRequestInProgress = true;
            }
            else
            {
                if ( MultiProfileConfigContainer.Instance.IsControllerSelected() )
                    MultiProfileConfigContainer.Instance.ResetControllerSelection();
                UserProfile.GetInstance.Reset();
            }
        }
        private void DownloadProfileResponse(
            PROFILE_OPERATION_TYPE profOpType,
            STATUS_CODE status,
            string msg
            )
        {
            // Cleared first, on every response, so Download can be used again whatever the result.
            _userProfile.IsDownloadRequestInProgress = false;
            if ( null != _passwordContainer )
            {
                // Dispatcher.Invoke runs ClearContents on the UI thread and waits for it to
                // finish, whichever thread delivers the response.
                Application.Current.Dispatcher.Invoke( new Action( () =>
                { this._passwordContainer.ClearContents(); } ) );
            }
            // An error reports the message, resets both flags and skips all navigation.
            if (status == STATUS_CODE.STATUS_ERROR)
            {
                _appState.OnErrMessage(msg);
                _userProfile.IsCancelRequestInProgress = false;
                _userProfile.IsDownloadRequestInProgress = false;
                return;
            }
            switch ( profOpType )
            {
                // Both list types open the profile selection page; the cancel flag is left
                // unchanged here.
                case PROFILE_OPERATION_TYPE.ST_PROFILE_LIST:
                case PROFILE_OPERATION_TYPE.AT_PROFILE_LIST:
                    {
                        ViaAppState.GetInstance.PushPage( pelteNo.Utility.ViaPages.PageProfileSelection );
                        break;
                    }
                case PROFILE_OPERATION_TYPE.ROLE_SELECTION_DATA:
                    {
                        this._userProfile.IsCancelRequestInProgress = false;
                        this._userProfile.IsDownloadRequestInProgress = false;
                        break;
                    }
                case PROFILE_OPERATION_TYPE.DOWNLOAD:
                    {
                        Logger.DebugPrint( LOG_LEVEL.INFO, DEBUG_FLAGS.APR_COMMON, "Profile Down Load Complete" );
                        // Detaching the handler stops later status callbacks from reaching this
                        // page after it leaves.
                        mngdComp.UserProfileStatusHandler = null;
                        // The URL is saved automatically only when it was typed in, not when it
                        // came from a selected controller.
                        if ( !MultiProfileConfigContainer.Instance.IsControllerSelected() )
                        {
                            MultiProfileConfigContainer.Instance.AutoSave( this._userProfile.VpnUrl );
                        }
                        ViaAppState.GetInstance.ShowPage( ViaPages.PageVPNStatus, false );
                        break;
                    }
            }
        }

        /// <summary>
        /// Copies the SecureString into an unmanaged Unicode buffer and reads it back as a managed
        /// string. The finally block zeroes and frees that buffer. A null input gives an empty
        /// string.
        /// </summary>
        private string ConvertToUnsecureString( System.Security.SecureString securePassword )
        {
            if ( securePassword == null )
            {
                return string.Empty;
            }

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode( securePassword );
                return Marshal.PtrToStringUni( unmanagedString );
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode( unmanagedString );
            }
        }
        public override string RightBtnName
        {
            get { return "Setting"; }
        }
        public override ViaPages PageID
        {
            get { return ViaPages.PageUserProfile; }
        }

        /// <summary>
        /// Pushes the settings page onto the page stack instead of replacing this page.
        /// </summary>
        public override void OnRightCmd()
        {
            ViaAppState.GetInstance.PushPage( ViaPages.PageSetting );
        }
    }


    /// <summary>
    /// Collapsed rather than Hidden, so a false value also removes the element from layout.
    /// Unboxing a value that is not a bool throws.
    /// </summary>
    [ValueConversion( typeof( Boolean ), typeof( Visibility ) )]
    public class PageVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            return ( bool ) value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            return null;
        }
        #endregion
    }
}
