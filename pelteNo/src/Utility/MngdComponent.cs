/*
 * Bridges the WPF pages and the VPN engine in both directions. Outgoing, each public method
 * forwards a request to the plugin interface, some after first marking ViaAppState so the pages
 * show the pending work. Incoming, the explicit IResponseHandler methods receive the engine's
 * callbacks. Each wraps its work in Post so it runs on the thread that first read Instance, and
 * there updates ViaAppState, the shared containers, or a handler a view model assigned. The
 * certificate list from one callback is kept and attached to the profiles built in a later one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using pelteNo.View;
using VIAPluginBridge;

namespace pelteNo.Utility
{
    /// <summary>
    /// The program's only door to the engine. It wraps the plugin interface, hands itself in as the
    /// plugin's response handler, and turns each engine event into the handler, event or
    /// ViaAppState change the pages expect.
    /// </summary>
    public class MngdComponent : IResponseHandler
    {
        /// <summary>
        /// Signature of VpnStatusUpdateEvent: the reported operation, its status and the engine's
        /// message, which may be empty.
        /// </summary>
        public delegate void VpnStatusUpdateDelegate(APP_OPERATION_CODE opCode, STATUS_CODE statusCode, string message);

        #region Fields
        /// <summary>
        /// Only Instance creates it, because the constructor is private, so this class registers
        /// one response handler with the plugin.
        /// </summary>
        private static MngdComponent _instance;
        /// <summary>
        /// Taken from PluginFactory once; every outgoing request in this class goes through it.
        /// </summary>
        private IViaPlugin _viaPlugin;
        /// <summary>
        /// Null when Instance is first read on a thread without a synchronization context; Post
        /// then runs every callback directly on the calling thread.
        /// </summary>
        private SynchronizationContext _context;
        // The certificates of the last certificate request; the profile's Certificate property
        // lists them.
        private List<CertificateManaged> _certificates = new List<CertificateManaged>();
        #endregion

        #region Handlers set by the view models
        /// <summary>
        /// View models assign these public fields. Every callback checks its handler for null
        /// first, so an unassigned handler only means that event is dropped.
        /// </summary>
        public Action<object> InitStateResponse;
        public Action<PROFILE_OPERATION_TYPE, STATUS_CODE, string> UserProfileStatusHandler;
        public Action<object> ResetDownloadProfilePage;
        public Action<string> VirtualIPUpdateHandler;
        public Action<uint, uint> IpExchangeUpdates;
        public Action<string> LastLogonTimeUpdateHandler;
        public Action<AuthProfileListManaged> AuthProfileListHandler;
        public Action<List<CertificateManaged>> CertificateListHandler;
        public Action<string> BannerHandler;
        /// <summary>
        /// Receives url, urlResult, controller and postData in the engine's order, before the SAML
        /// page is shown.
        /// </summary>
        public Action<string, string, string, string> SAMLRequestHandler;

        /// <summary>
        /// Raised after VpnState has taken the reported operation.
        /// </summary>
        public event VpnStatusUpdateDelegate VpnStatusUpdateEvent;
        #endregion

        /// <summary>
        /// The context is captured before SetResponseHandler runs, so Post already sees it when the
        /// first callback arrives.
        /// </summary>
        private MngdComponent()
        {
            // The engine may call back on its own thread; events go to the thread that made the
            // component, the UI thread in the program.
            _context = SynchronizationContext.Current;
            _viaPlugin = PluginFactory.GetViaPlugInterface();
            _viaPlugin.SetResponseHandler(this);
        }

        /// <summary>
        /// The first read creates the component, and the thread doing that read decides where every
        /// engine event runs afterwards.
        /// </summary>
        public static MngdComponent Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MngdComponent();
                }
                return _instance;
            }
        }

        #region Calls to the engine
        public bool PreInitialize()
        {
            return _viaPlugin.VPNInterfacePreInit();
        }

        public void InitializePlugin()
        {
            _viaPlugin.VPNInitialize();
        }

        /// <summary>
        /// Only the profile and the address are logged; the user name and password are passed on
        /// without being written to the log.
        /// </summary>
        public void DownloadProfile(string url, string userName, string password, string profile,
                                    int authType, string encodeType, string certFilteringCriteria, int certAuthPort)
        {
            Logger.DebugPrint(LOG_LEVEL.INFO, DEBUG_FLAGS.APR_COMMON, string.Format("Download profile '{0}' from {1}", profile, url));
            _viaPlugin.DownloadProfile(url, userName, password, profile, authType, encodeType, certFilteringCriteria, certAuthPort);
        }

        public void CancelDownloadProfile()
        {
            _viaPlugin.CancelDownloadProfile();
        }

        public void ConnectVPN()
        {
            _viaPlugin.ConnectVPN();
        }

        public void DisconnectVPN()
        {
            _viaPlugin.DisconnectVPN();
        }

        /// <summary>
        /// The state is invalid until the engine reports it again; the gateway page waits for that
        /// before it downloads another profile.
        /// </summary>
        public void ClearVPNProfiles()
        {
            // Set before the engine call, so bound pages see AS_INVALID at once; a later VPNStatus
            // carrying one of the mapped operations replaces it.
            ViaAppState.GetInstance.VpnState = APPLICATION_STATE.AS_INVALID;
            if (ResetDownloadProfilePage != null)
            {
                // Lets the download page reset its form, if it registered a handler, before the
                // engine clears the profiles.
                ResetDownloadProfilePage(null);
            }
            _viaPlugin.ClearVPNProfile();
        }

        public void RefreshVPNProfile(bool bFromSystemTray)
        {
            // VPNProfiles clears this flag when the new list arrives, and ProfileOperationStatus
            // clears it on an error status; until one of them runs it stays set.
            ViaAppState.GetInstance.IsRefreshProfileInProgress = true;
            _viaPlugin.RefreshVPNProfile(bFromSystemTray);
        }

        public void SendXAuthDetails(int reaction, string userName, string password)
        {
            _viaPlugin.SendXAuthDetails(reaction, userName, password);
        }

        public void OnUserPin(int code, string pin)
        {
            _viaPlugin.OnUserPin(code, pin);
        }

        public void OnInternetErrResponse(int response)
        {
            _viaPlugin.ProcessInternetErrResponse(response);
        }

        public void PassCertSelectionIndex(int choice, int index)
        {
            _viaPlugin.PassCertSelectionIndex(choice, index);
        }

        public void OnBannerAgree(bool bAgree)
        {
            _viaPlugin.OnBannerAgree(bAgree);
        }

        public void OnSystemStateChange(SYSTEM_STATE_CHANGE_MANAGED stateChange)
        {
            _viaPlugin.SystemStateChange(stateChange);
        }

        public void ApplicationAboutToExit()
        {
            _viaPlugin.ApplicationAboutToExit();
        }

        public void ClearLogs()
        {
            _viaPlugin.ClearLogs();
        }

        public void SendLogs()
        {
            _viaPlugin.SendLogs();
        }
        #endregion

        #region Gateway list format
        /// <summary>
        /// The saved gateway lists are the base64 form of their UTF-8 text.
        /// </summary>
        public string Encode(string text)
        {
            // Example: "ab" becomes the UTF-8 bytes 0x61 0x62 and then "YWI=". Decode reverses
            // this, and input that is not base64 makes FromBase64String throw FormatException.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public string Decode(string encoded)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
        }
        #endregion

        #region IResponseHandler Members
        /// <summary>
        /// Runs the event on the component's thread; without a synchronization context (no UI
        /// thread) it runs at once.
        /// </summary>
        private void Post(Action handle)
        {
            // Without a context the handler runs synchronously on the engine's thread, so the
            // handlers cannot count on being on the UI thread.
            if (_context == null)
            {
                handle();
            }
            else
            {
                // Post queues the work and returns at once, so the engine's callback does not wait
                // for the UI to handle it.
                _context.Post(state => handle(), null);
            }
        }

        /// <summary>
        /// Shows a prompt page of the engine unless it is already visible.
        /// </summary>
        private static void ShowPrompt(ViaPages pageId)
        {
            // A prompt already on screen is not shown again. Otherwise it replaces the visible
            // page and leaves the stack as it is, so the pushed pages stay beneath it.
            IPageViewModel visible = ViaAppState.GetInstance.CurrentVisiblePage;
            if (visible == null || visible.PageID != pageId)
            {
                ViaAppState.GetInstance.ShowPage(pageId, false);
            }
        }

        void IResponseHandler.InitStateResponse(string state)
        {
            Post(() =>
            {
                Logger.DebugPrint(LOG_LEVEL.INFO, DEBUG_FLAGS.VIA_APP, "Init state - " + state);
                if (InitStateResponse != null)
                {
                    InitStateResponse(state);
                }
            });
        }

        void IResponseHandler.ProfileOperationStatus(PROFILE_OPERATION_TYPE operation, STATUS_CODE status, string message)
        {
            Post(() =>
            {
                Logger.DebugPrint(LOG_LEVEL.INFO, DEBUG_FLAGS.APR_COMMON, string.Format("Profile operation {0}, {1} - {2}", operation, status, message));
                // An error ends any refresh in progress; without this the flag would stay set,
                // because no profile list may follow the error.
                if (status == STATUS_CODE.STATUS_ERROR)
                {
                    ViaAppState.GetInstance.IsRefreshProfileInProgress = false;
                }
                if (UserProfileStatusHandler != null)
                {
                    UserProfileStatusHandler(operation, status, message);
                }
            });
        }

        void IResponseHandler.VPNStatus(APP_OPERATION_CODE operation, STATUS_CODE status, string message)
        {
            Post(() =>
            {
                Logger.DebugPrint(LOG_LEVEL.INFO, DEBUG_FLAGS.VIA_APP, string.Format("VPN status {0}, {1} - {2}", operation, status, message));
                ViaAppState appState = ViaAppState.GetInstance;
                // Operations not listed here leave VpnState unchanged; the error message, the
                // prompt check and the event below still run for them.
                switch (operation)
                {
                    case APP_OPERATION_CODE.OPP_CONNECTING:
                        appState.VpnState = APPLICATION_STATE.AS_CONNECTING;
                        break;
                    case APP_OPERATION_CODE.OPP_CONNECTED:
                        appState.VpnState = APPLICATION_STATE.AS_CONNECTED;
                        break;
                    case APP_OPERATION_CODE.OPP_DISCONNECTING:
                        appState.VpnState = APPLICATION_STATE.AS_DISCONNECTING;
                        break;
                    case APP_OPERATION_CODE.OPP_DISCONNECTED:
                        appState.VpnState = APPLICATION_STATE.AS_DISCONNECTED;
                        break;
                    case APP_OPERATION_CODE.OPP_NO_PROFILE:
                        appState.VpnState = APPLICATION_STATE.AS_NOPROFILE;
                        break;
                    case APP_OPERATION_CODE.OPP_DETECTING_PROFILES:
                        appState.VpnState = APPLICATION_STATE.AS_DETECTING;
                        break;
                }
                // Only an error with text raises the error banner; an error with an empty message
                // changes nothing but the state.
                if (status == STATUS_CODE.STATUS_ERROR && !string.IsNullOrEmpty(message))
                {
                    appState.OnErrMessage(message);
                }
                // A prompt of the engine is answered once the connection went on either way.
                IPageViewModel visible = appState.CurrentVisiblePage;
                // Example: the XAuth page is up and OPP_CONNECTED arrives, so the stack is cleared
                // and the VPN status page slides in the reverse way. OPP_CONNECTING is excluded,
                // so a prompt shown while connecting stays up.
                if (operation != APP_OPERATION_CODE.OPP_CONNECTING && visible != null &&
                    (visible.PageID == ViaPages.PageXAuth || visible.PageID == ViaPages.PageSAML ||
                     visible.PageID == ViaPages.PageCertificateSelection || visible.PageID == ViaPages.PageBanner))
                {
                    appState.ShowPage(ViaPages.PageVPNStatus, true);
                }
                // Raised last, so subscribers read the VpnState and the visible page as already
                // updated.
                if (VpnStatusUpdateEvent != null)
                {
                    VpnStatusUpdateEvent(operation, status, message);
                }
            });
        }

        void IResponseHandler.NetworkInformation(NetworkInfo info, NETWORK_TRUSTINESS trust, NET_TUNNEL_TYPE tunnel, SECURITY_TYPE security)
        {
            Post(() =>
            {
                // The network tab is enabled when the first network information arrives; nothing
                // in this class disables it again.
                NetworkInformation.NetworkInformationInstance.UpdateNetworkInformation(info);
                ViaAppState.GetInstance.NetworkType = trust;
                ViaAppState.GetInstance.TunnelType = tunnel;
                ViaAppState.GetInstance.SecurityType = security;
                if (!TabItemContainer.Instance.EnableNetworkView)
                {
                    TabItemContainer.Instance.EnableNetworkView = true;
                }
            });
        }

        void IResponseHandler.VirtualIP(string ipAddress)
        {
            Post(() =>
            {
                if (VirtualIPUpdateHandler != null)
                {
                    VirtualIPUpdateHandler(ipAddress);
                }
            });
        }

        void IResponseHandler.PacketsExchanged(uint sent, uint received)
        {
            Post(() =>
            {
                if (IpExchangeUpdates != null)
                {
                    IpExchangeUpdates(sent, received);
                }
            });
        }

        void IResponseHandler.LastLogonTime(string lastLogonTime)
        {
            Post(() =>
            {
                if (LastLogonTimeUpdateHandler != null)
                {
                    LastLogonTimeUpdateHandler(lastLogonTime);
                }
            });
        }

        void IResponseHandler.PinRequest(string message)
        {
            Post(() =>
            {
                // The text is set before the flag, so whatever reacts to IsPinRequired finds the
                // engine's message already in place.
                ViaAppState.GetInstance.strMsg = message;
                ViaAppState.GetInstance.IsPinRequired = true;
            });
        }

        void IResponseHandler.InternetError()
        {
            // Only sets the flag; this class never clears it.
            Post(() => { ViaAppState.GetInstance.InternetError = true; });
        }

        void IResponseHandler.XAuthRequest()
        {
            Post(() => ShowPrompt(ViaPages.PageXAuth));
        }

        void IResponseHandler.SAMLRequest(string url, string urlResult, string controller, string postData)
        {
            Post(() =>
            {
                // The flag is set and the handler gets the request data before the page is shown,
                // so the SAML page has its address when it appears.
                ViaAppState.GetInstance.IsXAuthSAMLRequired = true;
                if (SAMLRequestHandler != null)
                {
                    SAMLRequestHandler(url, urlResult, controller, postData);
                }
                ShowPrompt(ViaPages.PageSAML);
            });
        }

        void IResponseHandler.VPNProfiles(List<VPNProfileManaged> profiles)
        {
            Post(() =>
            {
                VPNProfileContainer container = VPNProfileContainer.VPNProfContnrInstance;
                // The list is rebuilt from scratch. Each profile gets the certificates of the last
                // CertificateList callback, which stay an empty list until one arrives.
                container.VPNProfileList.Clear();
                profiles.ForEach(p => container.VPNProfileList.Add(new VPNProfile(p, _certificates)));
                if (!TabItemContainer.Instance.EnableProfileView)
                {
                    TabItemContainer.Instance.EnableProfileView = true;
                }
                ViaAppState.GetInstance.IsRefreshProfileInProgress = false;
            });
        }

        void IResponseHandler.CertificateList(List<CertificateManaged> certificates)
        {
            Post(() =>
            {
                // The reference is replaced, so profiles built later see this list.
                _certificates = certificates;
                if (CertificateListHandler != null)
                {
                    CertificateListHandler(certificates);
                }
                ShowPrompt(ViaPages.PageCertificateSelection);
            });
        }

        void IResponseHandler.AuthProfileList(AuthProfileListManaged authProfiles)
        {
            Post(() =>
            {
                if (AuthProfileListHandler != null)
                {
                    AuthProfileListHandler(authProfiles);
                }
            });
        }

        void IResponseHandler.Banner(string text)
        {
            Post(() =>
            {
                if (BannerHandler != null)
                {
                    BannerHandler(text);
                }
                ShowPrompt(ViaPages.PageBanner);
            });
        }

        void IResponseHandler.PluginState(int state)
        {
            // A plain cast: 0 and 1 map to PLUGIN_RUNNING and PLUGIN_BLOCKED_TEMPORARILY, and any
            // other value becomes an unnamed enum value.
            Post(() => { ViaAppState.GetInstance.PluginState = (ViaPluginState)state; });
        }
        #endregion
    }
}
