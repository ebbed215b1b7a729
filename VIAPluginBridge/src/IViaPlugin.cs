/*
 * Declares the two directions of the GUI–plugin exchange: IViaPlugin holds the calls the GUI makes
 * into the engine, and IResponseHandler holds the events the engine raises back. A caller first
 * hands its IResponseHandler to SetResponseHandler; events that arrive before that are not
 * delivered.
 */
using System.Collections.Generic;

namespace VIAPluginBridge
{
    #region Main functional exchange interface (Managed Interface for GUI)
    /// <summary>
    /// The calls the GUI makes into the plugin. The plugin answers through the IResponseHandler
    /// handed in with SetResponseHandler.
    /// </summary>
    public interface IViaPlugin
    {
        /// <summary>
        /// Can be called again to swap the handler; each later event goes to whichever handler was
        /// set last.
        /// </summary>
        void SetResponseHandler(IResponseHandler handler);
        bool VPNInterfacePreInit();
        void VPNInitialize();
        void DownloadProfile(string url, string userName, string password, string profile,
                             int authType, string encodeType, string certFilteringCriteria, int certAuthPort);
        void CancelDownloadProfile();
        void ConnectVPN();
        void DisconnectVPN();
        void ClearVPNProfile();
        void RefreshVPNProfile(bool b_refreshprofilefromsystemtray);
        void SendXAuthDetails(int reaction, string userName, string password);
        void OnUserPin(int code, string pin);
        void PassCertSelectionIndex(int choice, int index);
        void OnBannerAgree(bool bAgree);
        void ProcessInternetErrResponse(int iResponse);
        /// <summary>
        /// Only the SYSTEM_STATE_CHANGE_MANAGED value crosses this call, so SESSION_LOGOFF and
        /// SSC_LOG_OFF are indistinguishable here.
        /// </summary>
        void SystemStateChange(SYSTEM_STATE_CHANGE_MANAGED stateChange);
        void ApplicationAboutToExit();
        /// <summary>
        /// Level and category are plain numbers; the LOG_LEVEL values run from 1 (error) to 7 (call
        /// trace) when cast to uint.
        /// </summary>
        void DebugPrint(uint level, uint category, string file, string function, int line, string message);
        void ClearLogs();
        void SendLogs();
        void CloseLog();
    }

    /// <summary>
    /// The events the plugin raises; the GUI implements this and hands it to the plugin.
    /// </summary>
    public interface IResponseHandler
    {
        /// <summary>
        /// The bridge raises each event synchronously, inside the plugin's own callback, so a
        /// long-running handler holds up the plugin's call.
        /// </summary>
        void InitStateResponse(string state);
        /// <summary>
        /// Operation and status are cast from raw ints, so a value the enums don't name arrives as
        /// an unnamed enum value rather than an error.
        /// </summary>
        void ProfileOperationStatus(PROFILE_OPERATION_TYPE operation, STATUS_CODE status, string message);
        void VPNStatus(APP_OPERATION_CODE operation, STATUS_CODE status, string message);
        /// <summary>
        /// String fields of info are null wherever the plugin passed a null pointer.
        /// </summary>
        void NetworkInformation(NetworkInfo info, NETWORK_TRUSTINESS trust, NET_TUNNEL_TYPE tunnel, SECURITY_TYPE security);
        void VirtualIP(string ipAddress);
        void PacketsExchanged(uint sent, uint received);
        void LastLogonTime(string lastLogonTime);
        void PinRequest(string message);
        void InternetError();
        void XAuthRequest();
        void SAMLRequest(string url, string urlResult, string controller, string postData);
        /// <summary>
        /// Each event gets a newly built list that the bridge keeps no reference to.
        /// </summary>
        void VPNProfiles(List<VPNProfileManaged> profiles);
        void CertificateList(List<CertificateManaged> certificates);
        void AuthProfileList(AuthProfileListManaged authProfiles);
        void Banner(string text);
        void PluginState(int state);
    }
    #endregion
}
