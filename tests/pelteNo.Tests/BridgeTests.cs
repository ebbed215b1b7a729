using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using VIAPluginBridge;
using Xunit;

// The engine is one native library per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pelteNo.Tests
{
    /// <summary>
    /// Drives the plugin bridge directly with a RecordingHandler and no view models. It checks what
    /// each engine call delivers to the handler.
    /// </summary>
    public class BridgeTests
    {
        const string Url = "https://gw.example.test/vpn";
        /// <summary>
        /// xUnit builds a new instance for every test, so the constructor below resets the engine
        /// each time.
        /// </summary>
        readonly IViaPlugin plugin = PluginFactory.GetViaPlugInterface();
        readonly RecordingHandler handler = new RecordingHandler();

        public BridgeTests()
        {
            // The handler is set before the profile is cleared. Events raised while clearing are
            // then dropped, so each test sees only its own.
            plugin.SetResponseHandler(handler);
            plugin.ClearVPNProfile();
            handler.Events.Clear();
        }

        /// <summary>
        /// Events is cleared between the download and the connect, so it holds only what ConnectVPN
        /// delivered. The exact-sequence check below relies on this.
        /// </summary>
        void Connect(string profile)
        {
            plugin.DownloadProfile(Url, "Zoë", "secret", profile, 0, "utf-8", "", 0);
            handler.Events.Clear();
            plugin.ConnectVPN();
        }

        [Fact]
        public void DownloadDeliversTheAuthProfilesAndThenTheChosenProfile()
        {
            // An empty profile name asks the gateway for its auth profiles instead of a profile.
            plugin.DownloadProfile(Url, "Zoë", "secret", "", 0, "utf-8", "", 0);

            Assert.Equal("gw.example.test", handler.AuthProfiles.connectingServerName);
            Assert.Contains(handler.AuthProfiles.authProfiles, p => p.name == "saml" && p.description == "Single sign-on");
            // The list status is the last event, so AuthProfileList came before it.
            Assert.Equal("Profile: " + PROFILE_OPERATION_TYPE.ST_PROFILE_LIST + " " + STATUS_CODE.STATUS_SUCCESS + " Choose an authentication profile", handler.Events.Last());

            plugin.DownloadProfile(Url, "Zoë", "secret", "xauth", 0, "utf-8", "", 0);

            // Profiles holds only the latest VPNProfiles list, which here has one profile.
            VPNProfileManaged profile = Assert.Single(handler.Profiles);
            Assert.Equal("xauth", profile.ProfileName);
            Assert.Equal("Zoë", profile.UserName);
            ProfilePropertyManaged server = profile.ProfileDtls.First(p => p.PropertyName == "Server");
            Assert.Equal(Url, server.PropertyValue);
            Assert.Equal("gw.example.test", Assert.Single(server.PropList).Description);
            Assert.Contains("Profile: " + PROFILE_OPERATION_TYPE.DOWNLOAD + " " + STATUS_CODE.STATUS_SUCCESS + " Profile downloaded", handler.Events);
        }

        [Fact]
        public void EachPromptReachesTheHandlerWithItsText()
        {
            Connect("xauth");
            // Exact order: the connecting status, then the plugin state, then the XAuth prompt.
            Assert.Equal(new[] { "VPN: " + APP_OPERATION_CODE.OPP_CONNECTING + " " + STATUS_CODE.STATUS_SUCCESS + " Connecting", "PluginState: 1", "XAuth" }, handler.Events);

            Connect("saml");
            // Both SAML URLs are the download URL with a path appended. The post data carries the
            // profile and user names.
            Assert.Equal("SAML: " + Url + "/saml/login " + Url + "/saml/result gw.example.test profile=saml&user=Zoë", handler.Events.Last());

            Connect("pin");
            Assert.Equal("Pin: Enter the PIN for pin", handler.Events.Last());

            Connect("banner");
            Assert.Equal("Banner: <html><body>Access to gw.example.test is for authorised users only.</body></html>", handler.Events.Last());

            // A URL with no host gives InternetError instead of a profile status.
            plugin.DownloadProfile("https://", "", "", "", 0, "utf-8", "", 0);
            Assert.Equal("InternetError", handler.Events.Last());
        }

        [Fact]
        public void CertificatesArriveAsManagedCertificatesAndTheChoiceConnects()
        {
            Connect("certificate");

            Assert.Equal(2, handler.Certificates.Count);
            CertificateManaged valid = handler.Certificates[0];
            Assert.Equal("Zoë", valid.Name);
            Assert.Equal(StoreLocation.CurrentUser, (StoreLocation)valid.Location);
            Assert.Equal("gw.example.test CA", valid.Issuer);
            Assert.Equal("valid", valid.Validity);
            Assert.Equal(1, handler.Certificates[1].index);

            // The chosen index goes back to the engine. The engine then connects and writes the
            // certificate name into the profile's Certificate property.
            plugin.PassCertSelectionIndex(0, valid.index);

            Assert.Contains("VPN: " + APP_OPERATION_CODE.OPP_CONNECTED + " " + STATUS_CODE.STATUS_SUCCESS + " VPN tunnel is up", handler.Events);
            Assert.Equal("Zoë", handler.Profiles[0].ProfileDtls.First(p => p.PropertyName == "Certificate").PropertyValue);
        }

        [Fact]
        public void ConnectingReportsTheNetworkOfThisMachine()
        {
            Connect("none");

            Assert.Contains("Network: " + NETWORK_TRUSTINESS.NETWORK_UNTRUSTED + " " + NET_TUNNEL_TYPE.FULL_TUNNEL + " " + SECURITY_TYPE.SECURITY_SSL, handler.Events);
            Assert.Equal(Environment.MachineName, handler.Network.szNetworkId);
            Assert.Equal("gw.example.test", handler.Network.szRemoteIp);
            Assert.False(string.IsNullOrEmpty(handler.Network.szLocalIp));
            Assert.Contains("VirtualIP: " + handler.Network.szLocalIp, handler.Events);
            Assert.Contains(handler.Events, e => e.StartsWith("LastLogon: " + DateTime.Now.ToString("yyyy-MM-dd")));
        }

        [Fact]
        public void SystemStateChangeSendsEachStatesFlags()
        {
            // Every state that ends the session sends the same disconnected prefix. Only the
            // message after it differs.
            string disconnected = "VPN: " + APP_OPERATION_CODE.OPP_DISCONNECTED + " " + STATUS_CODE.STATUS_SUCCESS + " ";

            Connect("none");
            plugin.SystemStateChange(SYSTEM_STATE_CHANGE_MANAGED.SSC_LOG_OFF);
            Assert.Equal(disconnected + "The user logged off", handler.Events.Last());

            Connect("none");
            plugin.SystemStateChange(SYSTEM_STATE_CHANGE_MANAGED.SSC_SHUT_DOWN);
            Assert.Equal(disconnected + "The system is shutting down", handler.Events.Last());

            Connect("none");
            plugin.SystemStateChange(SYSTEM_STATE_CHANGE_MANAGED.SSC_SUSPEND);
            Assert.Equal(disconnected + "The system is suspending", handler.Events.Last());

            Connect("none");
            // The connect events are dropped, so the first event after resume is the Network
            // report.
            handler.Events.Clear();
            plugin.SystemStateChange(SYSTEM_STATE_CHANGE_MANAGED.SSC_RESUME);
            Assert.StartsWith("Network: ", handler.Events[0]);
        }

        [Fact]
        public void PreInitReducesTheEngineResultToABoolAndTheLogKeepsWideText()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bridge-log-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            string log = Path.Combine(folder, "engine.log");
            try
            {
                // The log is closed first so the next PreInit opens it again from the environment
                // variable.
                plugin.CloseLog();
                Environment.SetEnvironmentVariable("VIA_PLUGIN_LOG", folder);
                // A folder cannot be opened as the log file, so PreInit reports false.
                Assert.False(plugin.VPNInterfacePreInit());

                Environment.SetEnvironmentVariable("VIA_PLUGIN_LOG", log);
                Assert.True(plugin.VPNInterfacePreInit());
                plugin.DebugPrint((uint)LOG_LEVEL.INFO, (uint)DEBUG_FLAGS.DBG_UI, "Page.cs", "Show", 42, "Grüße");
                plugin.CloseLog();

                // The line holds the level and flags as numbers, then file:method:line and the
                // text. The non-ASCII text survives because the log keeps wide text.
                Assert.Contains("[3] [02000000] Page.cs:Show:42 Grüße", File.ReadAllText(log));
            }
            finally
            {
                Environment.SetEnvironmentVariable("VIA_PLUGIN_LOG", null);
                // A recursive delete also removes the log file inside the folder.
                Directory.Delete(folder, true);
            }
        }
    }
}
