/*
 * Implements the bridge's response handler by logging each callback, in arrival order, as a line
 * that starts with its name and goes on with the values it carried. Callbacks that bring managed
 * data also keep that data in a field, overwriting any earlier value, so a test can check both the
 * order of events and the latest data. Packet counts are logged by name only.
 */
using System.Collections.Generic;
using VIAPluginBridge;

namespace pelteNo.Tests
{
    /// <summary>
    /// Keeps every engine event the bridge delivers, as "Name: values", and the managed data.
    /// </summary>
    class RecordingHandler : IResponseHandler
    {
        /// <summary>
        /// One entry per callback; a VPN status call, for example, adds "VPN: " followed by the
        /// operation, status and message separated by spaces.
        /// </summary>
        public List<string> Events = new List<string>();
        /// <summary>
        /// Set by the network callback, and null until one arrives.
        /// </summary>
        public NetworkInfo Network;
        public List<VPNProfileManaged> Profiles;
        public List<CertificateManaged> Certificates;
        public AuthProfileListManaged AuthProfiles;

        public void InitStateResponse(string state) { Events.Add("Init: " + state); }
        public void ProfileOperationStatus(PROFILE_OPERATION_TYPE operation, STATUS_CODE status, string message) { Events.Add(string.Format("Profile: {0} {1} {2}", operation, status, message)); }
        public void VPNStatus(APP_OPERATION_CODE operation, STATUS_CODE status, string message) { Events.Add(string.Format("VPN: {0} {1} {2}", operation, status, message)); }
        public void NetworkInformation(NetworkInfo info, NETWORK_TRUSTINESS trust, NET_TUNNEL_TYPE tunnel, SECURITY_TYPE security) { Network = info; Events.Add(string.Format("Network: {0} {1} {2}", trust, tunnel, security)); }
        public void VirtualIP(string ipAddress) { Events.Add("VirtualIP: " + ipAddress); }
        public void PacketsExchanged(uint sent, uint received) { Events.Add("Packets"); }
        public void LastLogonTime(string lastLogonTime) { Events.Add("LastLogon: " + lastLogonTime); }
        public void PinRequest(string message) { Events.Add("Pin: " + message); }
        public void InternetError() { Events.Add("InternetError"); }
        public void XAuthRequest() { Events.Add("XAuth"); }
        public void SAMLRequest(string url, string urlResult, string controller, string postData) { Events.Add(string.Format("SAML: {0} {1} {2} {3}", url, urlResult, controller, postData)); }
        public void VPNProfiles(List<VPNProfileManaged> profiles) { Profiles = profiles; Events.Add("Profiles"); }
        public void CertificateList(List<CertificateManaged> certificates) { Certificates = certificates; Events.Add("Certificates"); }
        public void AuthProfileList(AuthProfileListManaged authProfiles) { AuthProfiles = authProfiles; Events.Add("AuthProfiles"); }
        public void Banner(string text) { Events.Add("Banner: " + text); }
        public void PluginState(int state) { Events.Add("PluginState: " + state); }
    }
}
