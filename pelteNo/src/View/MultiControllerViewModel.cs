/*
 * Drives the controller list page by comparing the highlighted row with the controller whose
 * profile is active. OK turns into one of three actions: connect the active controller, download
 * the highlighted controller's profile, or show a dialog offering to disconnect the running
 * session first. Commands are created lazily on first read, and their CanExecute checks read the
 * two indexes and flags from the app-state and user-profile singletons. A download installs
 * DownloadProfileResponse as the component's status handler. A disconnect subscribes
 * vpnStateObserver, which re-enters OnOKCmd once the state reaches disconnected.
 */
using pelteNo.Utility;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Xml.Serialization;
using VIAPluginBridge;

namespace pelteNo.View
{
    /// <summary>
    /// Backs the controller list. Two indexes drive it: _selectionIndex is the highlighted row, and
    /// _userSelectedItem is the controller whose profile was last chosen for download. When they
    /// are equal, the highlighted row is the active controller, and edit and delete are disabled
    /// for it.
    /// </summary>
    class MultiControllerViewModel : BasePageViewModel
    {
        /// <summary>
        /// A value of -1 means no row is highlighted, which is how the constructor starts it.
        /// </summary>
        int _selectionIndex;
        /// <summary>
        /// Starts from the container's SelectedControllerIndex and follows that index through the
        /// constructor's subscription.
        /// </summary>
        int _userSelectedItem;
        UserProfile _userProfile;
        /// <summary>
        /// When true, the delete confirmation is shown; OnDeleteConfirmation sets it back to false.
        /// </summary>
        bool _isDeleteRequired;
        /// <summary>
        /// True from the moment the user accepts disconnecting the running session until
        /// vpnStateObserver sees the disconnected state or the user cancels.
        /// </summary>
        bool _isDisconnectOldProfileInProgress;
        #region IPageViewModel Members
        public override ViaPages PageID
        {
            get
            {
                return  ViaPages.PageMultiController;
            }
        }

        public UserProfile UserProf
        {
            get
            {
                return _userProfile;
            }
            // The setter ignores its value, so the profile is always the UserProfile singleton.
            set
            {

            }
        }

        public ViaAppState VPNState
        {
            get
            {
                return ViaAppState.GetInstance;
            }
            // Any value assigned here is discarded; the getter always returns the singleton.
            set
            {

            }
        }

        #endregion

        public MultiControllerViewModel(IViewModelManager vmManager) : base(vmManager)
        {
            _selectionIndex = -1;
            _isDeleteRequired = false;
            _isDisconnectOldProfileInProgress = false;
            _userProfile = UserProfile.GetInstance;
            _userSelectedItem = MultiProfileConfigContainer.Instance.SelectedControllerIndex;

            // Subscribe for the notification of change in UI
            MultiProfileConfigContainer.Instance.SelectionIndexChangeDelegate += new System.EventHandler((o, p) => { this.UserSelectedItem = (p as EventArgsEx).SelectedIndex; });
        }

        public ObservableCollection<VPNController> Controllers
        {
            get
            {
                // The list is the container's own collection, so additions and deletions made
                // through the container show up here directly.
                return MultiProfileConfigContainer.Instance.VpnControllers;
            }
        }
        public int SelectionIndex
        {
            get
            {
                return _selectionIndex;
            }
            set
            {
                Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.DBG_UI, String.Format("User changed the controller entry from {0} to {1}", this._selectionIndex, value));
                this._selectionIndex = value;
                // The value assigned is ignored; the assignment only raises a change notification
                // so that the derived IsItemSelected is re-read.
                IsItemSelected = true;
                OnPropertyChanged("SelectionIndex");
            }
        }

        public int UserSelectedItem
        {
            get
            {
                return _userSelectedItem;
            }
            set
            {
                this._userSelectedItem = value;
                IsItemSelected = true;
                OnPropertyChanged("UserSelectedItem");
            }
        }

        public bool IsItemSelected
        {
            get
            {
                // Computed on every read. For example, row 2 highlighted while controller 2 is
                // active gives true; row 1 highlighted with controller 2 active gives false.
                return (_selectionIndex == _userSelectedItem);
            }
            // The setter ignores its value and only raises PropertyChanged.
            set
            {
                OnPropertyChanged("IsItemSelected");
            }
        }

        public bool IsDeleteRequired
        {
            get
            {
                return this._isDeleteRequired;
            }
            set
            {
                this._isDeleteRequired = value;
                OnPropertyChanged("IsDeleteRequired");
            }
        }

        public bool IsDisconnectOldProfileInProgress
        {
            get
            {
                return this._isDisconnectOldProfileInProgress;
            }
            set
            {
                this._isDisconnectOldProfileInProgress = value;
                OnPropertyChanged("IsDisconnectOldProfileInProgress");
            }
        }

        public string ControllerToBeDeleted
        {
            get
            {
                // Returns null while no row is highlighted, which avoids indexing Controllers with
                // -1.
                if (_selectionIndex < 0) { return null; }
                return Controllers[_selectionIndex].Name;
            }
            // Assigning any value only refreshes bindings, which then read the highlighted row's
            // name again through the getter.
            set
            {

                OnPropertyChanged("ControllerToBeDeleted");
            }
        }

        private bool _isShowExistingSessionDialog;
        public bool IsShowExistingSessionDialog
        {
            get
            {
                return this._isShowExistingSessionDialog;
            }
            set
            {
                this._isShowExistingSessionDialog = value;
                OnPropertyChanged("IsShowExistingSessionDialog");
            }
        }

        #region Commands

        private ICommand _cmdOK;
        public ICommand CmdOK
        {
            get
            {
                // Each command is built on the first read and the same instance is returned
                // afterwards, so the page's casts to DelegateCommand find the object whose
                // CanExecuteChanged it raises.
                if (_cmdOK == null)
                {
                    // The command always passes true as bUserPressed, so a busy state produces the
                    // dialog or error message; vpnStateObserver passes false instead.
                    _cmdOK = new DelegateCommand(p => this.OnOKCmd(true),
                                                   p => this.CanDownload()
                                                    );
                }
                return _cmdOK;
            }
            set
            {
                _cmdOK = value;
            }
        }

        private ICommand _cmdCancelDownload;  
        public ICommand CmdCancelDownload  
        {  
            get  
            {  
                if (_cmdCancelDownload == null)  
                {  
                    _cmdCancelDownload = new DelegateCommand(p => this.OnCancelCommand(),
                                                            p=> this.CanCancel()); 
                }  
                return _cmdCancelDownload;  
            }  
            set  
            {  
                _cmdCancelDownload = value;  
            }  
        }

        private ICommand _addController;  
        public ICommand AddController  
        {  
            get  
            {  
                if (_addController == null)  
                {  
                    _addController = new DelegateCommand( p=> this.OnCmdAddController());
                }  
                return _addController;  
            }  
            set  
            {  
                _addController = value;  
            }  
        }

        private ICommand _cmdEditControllerEntry;  
        public ICommand CmdEditControllerEntry  
        {  
            get  
            {  
                if (_cmdEditControllerEntry == null)  
                {  
                    // CmdEditControllerEntry and CmdDeleteControllerEntry have no setter, so their
                    // lazily built instances cannot be replaced.
                    _cmdEditControllerEntry = new DelegateCommand(p=> this.OnEditControllerEntry(), p => this.CanEditControllerEntry());  
                }  
                return _cmdEditControllerEntry;  
            }    
        }

        private ICommand _cmdDeleteControllerEntry;
        public ICommand CmdDeleteControllerEntry
        {
            get
            {
                if (_cmdDeleteControllerEntry == null)
                {
                    _cmdDeleteControllerEntry = new DelegateCommand(p => this.OnDeleteControllerEntry(), p=> this.CanDeleteControllerEntry());
                }
                return _cmdDeleteControllerEntry;
            }
        }

        #region CmdDeletionConfirmed

        private ICommand _cmdDeletionConfirmed;
        public ICommand CmdDeletionConfirmed
        {
            get
            {
                if (_cmdDeletionConfirmed == null)
                {
                    // The command parameter is cast to string, and only "True" confirms the
                    // deletion.
                    _cmdDeletionConfirmed = new DelegateCommand(p => this.OnDeleteConfirmation((string)p));
                }
                return _cmdDeletionConfirmed;
            }
            set
            {
                _cmdDeletionConfirmed = value;
            }
        }

        #endregion
        private ICommand _cmdDisconnectExistingVPNSession;
        public ICommand CmdDisconnectExistingVPNSession
        {
            get
            {
                if (_cmdDisconnectExistingVPNSession == null)
                {
                    _cmdDisconnectExistingVPNSession = new DelegateCommand(p => this.OnDisconnectExistingVPNSession((string)p),
                                                                    p=>CanDisconnectExistingVPNSession());
                }
                return _cmdDisconnectExistingVPNSession;
            }
            set
            {
                _cmdDisconnectExistingVPNSession = value;
            }
        }

        private ICommand _cmdCancelDisconnectExistingVPNSession;
        public ICommand CmdCancelDisconnectExistingVPNSession
        {
            get
            {
                if (_cmdCancelDisconnectExistingVPNSession == null)
                {
                    // Shares its handler with CmdDisconnectExistingVPNSession and has no
                    // CanExecute check; the string parameter decides whether the call disconnects
                    // or cancels.
                    _cmdCancelDisconnectExistingVPNSession = new DelegateCommand(p => this.OnDisconnectExistingVPNSession((string)p));
                }
                return _cmdCancelDisconnectExistingVPNSession;
            }
            set
            {
                _cmdCancelDisconnectExistingVPNSession = value;
            }
        }
        #endregion

        #region CmdOK Command Methods
        void OnOKCmd(bool bUserPressed)
        {
            Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.DBG_UI, "OnOKCmd - Use clicked the OK Command");
            // Reached when the highlighted row is already the active controller: the method
            // connects or shows status rather than downloading again.
            if ((UserSelectedItem == _selectionIndex) && ((ViaAppState.GetInstance.VpnState != APPLICATION_STATE.AS_INVALID)))
            {
                if (ViaAppState.GetInstance.VpnState == APPLICATION_STATE.AS_DISCONNECTED)
                {
                    if (ViaAppState.GetInstance.AllowUserToConnect)
                    {
                        // The state is set to connecting before ConnectVPN is called, so the
                        // page's binding and the CanExecute checks see the busy state at once.
                        ViaAppState.GetInstance.VpnState = APPLICATION_STATE.AS_CONNECTING;
						MngdComponent.Instance.ConnectVPN();
                        ViaAppState.GetInstance.ShowPage(ViaPages.PageVPNStatus, true);
                    }
                    else
                    {
                        Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.DBG_UI, "OnOKCmd - User is not allowed to connect");
                    }
                }
                else if (ViaAppState.GetInstance.VpnState == APPLICATION_STATE.AS_CONNECTED)
                {
                    Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.DBG_UI, "OnOKCmd - VPN is already connected");
                    ViaAppState.GetInstance.ShowPage(ViaPages.PageVPNStatus, true);
                }
                else if ((ViaAppState.GetInstance.VpnState != APPLICATION_STATE.AS_CONNECTED) &&
                (ViaAppState.GetInstance.VpnState != APPLICATION_STATE.AS_CONNECTING) &&
                (ViaAppState.GetInstance.VpnState != APPLICATION_STATE.AS_DISCONNECTING) &&
                (ViaAppState.GetInstance.VpnState != APPLICATION_STATE.AS_DETECTING) &&
                (ViaAppState.GetInstance.NetworkType != VIAPluginBridge.NETWORK_TRUSTINESS.NT_TRUSTED))
                {
                    Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.DBG_UI, "OnOKCmd - Unexpected state for previosuly downloaded profile");
                }
            }
            else
            {
                // A new profile is downloaded only when no session is up or changing and the
                // network is not trusted; the other cases fall to the bUserPressed branch.
                if ((ViaAppState.GetInstance.VpnState != APPLICATION_STATE.AS_CONNECTED) &&
                    (ViaAppState.GetInstance.VpnState != APPLICATION_STATE.AS_CONNECTING) &&
                    (ViaAppState.GetInstance.VpnState != APPLICATION_STATE.AS_DISCONNECTING) &&
                    (ViaAppState.GetInstance.NetworkType != VIAPluginBridge.NETWORK_TRUSTINESS.NT_TRUSTED))
                {
                    if (ViaAppState.GetInstance.VpnState == APPLICATION_STATE.AS_DISCONNECTED)
                    {
                        Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.DBG_UI, "OnOKCmd - Requesting clearing profile");
                        // Dispatcher.Invoke runs the clearing on the UI thread and waits for it to
                        // finish, so old profiles are gone before the download request below is
                        // made.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            //Deleting te existing profiles before starting new download profile progress
                            VPNProfileContainer.VPNProfContnrInstance.VPNProfileList.Clear();
                            MngdComponent.Instance.ClearVPNProfiles();
                            TabItemContainer.Instance.EnableProfileView = false;
                            TabItemContainer.Instance.EnableNetworkView = false;
                        }));
                        
                    }
                    // Controllers[_selectionIndex] needs a highlighted row; on the command path
                    // CanDownload blocks OK while the index is -1.
                    UserProfile.GetInstance.VpnUrl = Controllers[_selectionIndex].URL;
                    UserProfile.GetInstance.Profile = Controllers[_selectionIndex].AuthProfile;
                    UserProfile.GetInstance.AuthType = Controllers[_selectionIndex].Authtype;
                    UserProfile.GetInstance.EncodeType = Controllers[_selectionIndex].Encodetype;
					UserProfile.GetInstance.CertFilteringCriteria = Controllers[_selectionIndex].CertFilteringCriteria;
					UserProfile.GetInstance.CertAuthPort = Controllers[_selectionIndex].CertAuthPort;
                    // Polls the state once a second, at most five times, and leaves early once it
                    // reads AS_INVALID; if the state never changes, about five seconds pass before
                    // the download request.
                    for (int retry = 0; retry < 5; retry++)
                    {
                        if (ViaAppState.GetInstance.VpnState == APPLICATION_STATE.AS_INVALID)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(1000);
                    }
                    // The highlighted row becomes the active controller as soon as the request is
                    // made, before any response arrives, which turns IsItemSelected true and
                    // disables edit and delete for that row.
                    UserSelectedItem = this._selectionIndex;
                    UserProf.IsDownloadRequestInProgress = true;
                    Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.DBG_UI, string.Format("OnOKCmd - Requesting download profile for {0}", UserProfile.GetInstance.VpnUrl));
                    // The handler is replaced before the request is sent, so every response to
                    // this download reaches DownloadProfileResponse.
                    MngdComponent.Instance.UserProfileStatusHandler = (p1,p2,p3) => this.DownloadProfileResponse(p1,p2,p3);
                    // Only the URL, profile, auth and encoding type, certificate filtering
                    // criteria and certificate auth port are passed; the second and third
                    // arguments are empty strings.
                    MngdComponent.Instance.DownloadProfile(UserProf.VpnUrl, "", "", UserProf.Profile, UserProf.AuthType, UserProf.EncodeType, UserProf.CertFilteringCriteria, UserProf.CertAuthPort);
                }
                else if(bUserPressed)
                {
                    // While connected, the user is offered to disconnect first; in a connecting or
                    // disconnecting state, or on a trusted network in any state, an error message
                    // is shown instead.
                    if (ViaAppState.GetInstance.VpnState == APPLICATION_STATE.AS_CONNECTED)
                    {
                        IsShowExistingSessionDialog = true;
                    }
                    else
                    {
                        ViaAppState.GetInstance.OnErrMessageFromGui("Let the application complete its ongoing operation or stop the ongoing operation before changing the selection");
                    }
                }
            }
        }

        bool CanDownload()
        {
            bool bRet = true;
            // With nothing highlighted or a download already pending, OK is disabled.
            if((this._selectionIndex < 0) ||  (true == UserProf.IsDownloadRequestInProgress) )
            {
                bRet = false;
            }
            else if(this._selectionIndex == _userSelectedItem)
            {
                // For the active controller, OK means connect, so it follows AllowUserToConnect;
                // for any other row, OK means download and stays enabled.
                if(ViaAppState.GetInstance.AllowUserToConnect == false)
                {
                    bRet = false;
                }
            }
            return bRet;
        }
        #endregion

        #region Cancel Command
        bool CanCancel()
        {
            // Cancel is disabled only while an earlier cancel request is still pending.
            return (!_userProfile.IsCancelRequestInProgress);
        }
        void OnCancelCommand()
        {
            if (_userProfile.IsDownloadRequestInProgress)
            {
                MngdComponent.Instance.CancelDownloadProfile();
                Logger.DebugPrint(LOG_LEVEL.LOG_DEBUG, DEBUG_FLAGS.DBG_UI, "User cancelled the download profile operation from multicontroller page");
                _userProfile.IsCancelRequestInProgress = true;
                // After a cancelled download, no controller is recorded as selected in the
                // container.
                MultiProfileConfigContainer.Instance.SelectedControllerIndex = -1;
            }
            else
            {
                Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.DBG_UI, "User cancelled multicontroller entry selection");
                // Without a download, the container's index is cleared only when it no longer
                // matches the active controller, and the user profile is reset in every case.
                if (MultiProfileConfigContainer.Instance.SelectedControllerIndex != this._userSelectedItem)
                {
                    MultiProfileConfigContainer.Instance.SelectedControllerIndex = -1;
                }
                UserProfile.GetInstance.Reset();
            }
        }
        #endregion

        #region AddController Command
        void OnCmdAddController()
        {
            // The default message id opens the add/edit page in add mode.
            _viewModelManager.SendMessage(ViaPages.PageControllerAddEdit, new ViewModelMessage());
        }
        #endregion

        #region EditController Command
        bool CanEditControllerEntry()
        {
            // Edit and delete share this rule: the active controller and the no-row state are
            // always refused, and any other row is left to the container's
            // CanEntryBeEditedOrDeleted.
            if((_userSelectedItem == _selectionIndex) || (_selectionIndex < 0))
            {
                return false;
            }
            return MultiProfileConfigContainer.Instance.CanEntryBeEditedOrDeleted(this._selectionIndex);
        }
        void OnEditControllerEntry()
        {
            MsgEditControllerEntry Msg = new MsgEditControllerEntry();
            Msg.ControllerUrl = Controllers[_selectionIndex].URL;
            Msg.ControllerName = Controllers[_selectionIndex].Name;
            // The index goes with the URL and name so the add/edit page can write the change back
            // to the same entry.
            Msg.SelectedIndex = _selectionIndex;
            _viewModelManager.SendMessage(ViaPages.PageControllerAddEdit, Msg);
        }
        #endregion


        #region Disconnect Existing VPN Session
        private bool CanDisconnectExistingVPNSession()
        {
            // Requires both a connected session and permission to disconnect.
            return (ViaAppState.GetInstance.VpnState == APPLICATION_STATE.AS_CONNECTED) && (ViaAppState.GetInstance.AllowUserToDisconnect == true);
        }

        private void OnDisconnectExistingVPNSession(string bVal)
        {
            // The parameter arrives as a string, so only the exact text "True" disconnects; any
            // other value, null included, cancels.
            if (bVal == "True")
            {
                if (ViaAppState.GetInstance.VpnState == APPLICATION_STATE.AS_CONNECTED)
                {
                    IsDisconnectOldProfileInProgress = true;
                    // The state is set to disconnecting before DisconnectVPN, and the observer is
                    // subscribed before the call so that no status update after it is missed.
                    ViaAppState.GetInstance.VpnState = APPLICATION_STATE.AS_DISCONNECTING;

                    MngdComponent.Instance.VpnStatusUpdateEvent += new MngdComponent.VpnStatusUpdateDelegate(vpnStateObserver);
                    Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.DBG_UI, "User Accepted to disconnect ongoing session");
                    MngdComponent.Instance.DisconnectVPN();
                }
            }
            else
            {
                // Removing a freshly created delegate for the same method on the same instance
                // detaches the handler added earlier, because delegate equality compares target
                // and method.
                MngdComponent.Instance.VpnStatusUpdateEvent -= new MngdComponent.VpnStatusUpdateDelegate(vpnStateObserver);
                IsDisconnectOldProfileInProgress = false;
                IsShowExistingSessionDialog = false;
                Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.DBG_UI, "User canceled to disconnect ongoing session");
            }
        }
        /// <summary>
        /// Every status update arrives here, but only the disconnected state acts. The handler then
        /// detaches itself so it runs once, hides the dialog, and calls OnOKCmd(false) to download
        /// the highlighted controller; if the state is busy by then, no dialog or error is shown.
        /// </summary>
        void vpnStateObserver(VIAPluginBridge.APP_OPERATION_CODE opCode, VIAPluginBridge.STATUS_CODE statusCode, string message)
        {
            if (ViaAppState.GetInstance.VpnState == APPLICATION_STATE.AS_DISCONNECTED)
            {
                MngdComponent.Instance.VpnStatusUpdateEvent -=  new MngdComponent.VpnStatusUpdateDelegate(vpnStateObserver);
                IsDisconnectOldProfileInProgress = false;
                IsShowExistingSessionDialog = false;
                Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.DBG_UI, "Ongoing session Disconnected, proceed for downloading new profile");
                OnOKCmd(false);
            }

        }
        #endregion
        #region DeleteController Command
        private void OnDeleteConfirmation(string bVal)
        {
            // Any value other than "True" only closes the confirmation; in both cases
            // IsDeleteRequired goes back to false.
            if (bVal == "True")
            {
                MultiProfileConfigContainer.Instance.DeleteControllerEntry(_selectionIndex);
            }
            IsDeleteRequired = false;
        }

        bool CanDeleteControllerEntry()
        {
            if ((_userSelectedItem == _selectionIndex) || (_selectionIndex < 0))
            {
                return false;
            }
            return MultiProfileConfigContainer.Instance.CanEntryBeEditedOrDeleted(this._selectionIndex);
        }

        void OnDeleteControllerEntry()
        {
            // The string assigned is never stored: the assignment only makes the dialog's binding
            // re-read the highlighted row's name.
            ControllerToBeDeleted = "Updated";
            IsDeleteRequired = true;
        }
        #endregion

        #region  MngdLib Method Definitions
        private void DownloadProfileResponse(PROFILE_OPERATION_TYPE profOpType, STATUS_CODE status, string msg)
        {
            // Cleared on every callback, so OK can be enabled again whatever the outcome.
            UserProf.IsDownloadRequestInProgress = false;

            if (status == STATUS_CODE.STATUS_ERROR)
            {
                ViaAppState.GetInstance.OnErrMessage(msg);
                UserProf.IsCancelRequestInProgress = false;
                UserProf.IsDownloadRequestInProgress = false;
                // On an error, the container's selected controller index is reset to -1; the
                // status handler stays installed.
                MultiProfileConfigContainer.Instance.SelectedControllerIndex = -1;
                return;
            }
            switch(profOpType)
            {
                case PROFILE_OPERATION_TYPE.OP_ADD:
                case PROFILE_OPERATION_TYPE.OP_SYNC:
                    // Add and sync responses open the profile selection page on top of this one.
                    ViaAppState.GetInstance.PushPage(ViaPages.PageProfileSelection);
                    break;
                case PROFILE_OPERATION_TYPE.OP_GETPROFILES:
                    UserProf.IsCancelRequestInProgress = false;
                    UserProf.IsDownloadRequestInProgress = false;
                    break;
                case PROFILE_OPERATION_TYPE.OP_DOWNLOAD_PROFILE_COMPLETE:
                    Logger.DebugPrint(LOG_LEVEL.LOG_INFO, DEBUG_FLAGS.DBG_UI, "Profile Down Load Complete", "", "DownloadProfileResponse");
                    // Only the complete response removes the handler and records _userSelectedItem
                    // as the container's selected controller before showing the status page.
                    MngdComponent.Instance.UserProfileStatusHandler = null;
                    MultiProfileConfigContainer.Instance.UpdateControllerSelectionIndex(_userSelectedItem);
                    ViaAppState.GetInstance.ShowPage(ViaPages.PageVPNStatus, true);
                    break;

            }
        }

        #endregion
    }
}
