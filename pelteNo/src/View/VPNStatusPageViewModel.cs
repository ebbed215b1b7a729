using System.Windows.Input;
using pelteNo.Utility;
using VIAPluginBridge;

namespace pelteNo.View
{
    /// <summary>
    /// The status page: one button whose action follows the VPN state (download, connect,
    /// disconnect or cancel), the same action as the tray icon's click.
    /// </summary>
    class VPNStatusPageViewModel : BasePageViewModel, ISystemTrayAppStatus
    {
        private ICommand _vpnCmd;

        public VPNStatusPageViewModel(IViewModelManager vmManager)
            : base(vmManager)
        {
        }

        public ViaAppState AppState
        {
            get { return ViaAppState.GetInstance; }
        }

        public ICommand VPNCmd
        {
            get
            {
                if (_vpnCmd == null)
                {
                    _vpnCmd = new DelegateCommand(p => OnVPNCommand());
                }
                return _vpnCmd;
            }
        }

        /// <summary>
        /// No profile: the saved gateways if there are any, else the download page. Disconnected:
        /// connect; connected: disconnect, each when the user is allowed to. Connecting or
        /// disconnecting: cancel, which the engine takes as a disconnect.
        /// </summary>
        void OnVPNCommand()
        {
            ViaAppState appState = ViaAppState.GetInstance;
            Logger.DebugPrint(LOG_LEVEL.INFO, DEBUG_FLAGS.DBG_UI, string.Format("VPN button in state {0}", appState.VpnState));
            switch (appState.VpnState)
            {
                case APPLICATION_STATE.AS_NOPROFILE:
                    if (MultiProfileConfigContainer.Instance.VpnControllers.Count > 0)
                    {
                        appState.ShowPage(ViaPages.PageMultiController, false);
                    }
                    else
                    {
                        appState.ShowPage(ViaPages.PageUserProfile, false);
                    }
                    break;
                case APPLICATION_STATE.AS_DISCONNECTED:
                    if (appState.AllowUserToConnect)
                    {
                        appState.VpnState = APPLICATION_STATE.AS_CONNECTING;
                        MngdComponent.Instance.ConnectVPN();
                    }
                    break;
                case APPLICATION_STATE.AS_CONNECTED:
                    if (appState.AllowUserToDisconnect)
                    {
                        appState.VpnState = APPLICATION_STATE.AS_DISCONNECTING;
                        MngdComponent.Instance.DisconnectVPN();
                    }
                    break;
                case APPLICATION_STATE.AS_CONNECTING:
                case APPLICATION_STATE.AS_DISCONNECTING:
                    MngdComponent.Instance.DisconnectVPN();
                    break;
            }
        }

        public void OnSystemTrayClick()
        {
            OnVPNCommand();
        }

        /// <summary>
        /// The saved gateways open over the status page, when there are any.
        /// </summary>
        public override string LeftBtnName
        {
            get { return (MultiProfileConfigContainer.Instance.VpnControllers.Count > 0) ? "MultiProfileController" : null; }
        }

        public override string RightBtnName
        {
            get { return "Setting"; }
        }

        public override ViaPages PageID
        {
            get { return ViaPages.PageVPNStatus; }
        }

        public override void OnLeftCmd()
        {
            ViaAppState.GetInstance.PushPage(ViaPages.PageMultiController);
        }

        public override void OnRightCmd()
        {
            ViaAppState.GetInstance.PushPage(ViaPages.PageSetting);
        }
    }
}
