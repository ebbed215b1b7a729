/*
 * Checks two engine flows through the managed component: downloading a profile by picking one auth
 * profile from the gateway's offer, and the session ending on logoff or shutdown. xUnit builds the
 * class once per test, so each test gets a fresh Program.Start.
 */
using System.Linq;
using pelteNo.Utility;
using pelteNo.View;
using VIAPluginBridge;
using Xunit;

namespace pelteNo.Tests
{
    public class DownloadAndSessionTests
    {
        readonly Pages pages = Program.Start();
        /// <summary>
        /// Declared after pages so that it reads the singleton Program.Start has just made anew.
        /// </summary>
        readonly ViaAppState appState = ViaAppState.GetInstance;

        [Fact]
        public void TheAuthProfileChosenFromTheGatewaysOfferIsDownloaded()
        {
            UserProfile user = UserProfile.GetInstance;
            user.VpnUrl = Program.Url;
            user.UserName = "alice";
            // The download goes with no password and no profile name. The selection page is then
            // expected to hold the gateway's auth profiles and a server name equal to the host of
            // Program.Url.
            MngdComponent.Instance.DownloadProfile(user.VpnUrl, user.UserName, "", "", 0, "utf-8", "", 0);
            ProfileSelectionViewModel selection = pages.Page<ProfileSelectionViewModel>();
            Assert.Equal("gw.example.test", selection.ServerName);
            // Pushed as the app would, so the page is the visible one when its command runs.
            appState.PushPage(ViaPages.PageProfileSelection);

            selection.SelectProfileCmd.Execute(selection.AuthProfiles.First(p => p.Name == "banner"));

            Assert.IsType<VPNStatusPageViewModel>(appState.CurrentVisiblePage);
            Assert.Equal("banner", Assert.Single(VPNProfileContainer.VPNProfContnrInstance.VPNProfileList).ProfileName);
            Assert.Equal(APPLICATION_STATE.AS_DISCONNECTED, appState.VpnState);
        }

        [Fact]
        public void LogoffAndShutdownEndTheEngineSession()
        {
            Program.Download("none");
            MngdComponent.Instance.ConnectVPN();
            // Each connect is followed by one system event, and both events are expected to leave
            // the VPN disconnected.
            MngdComponent.Instance.OnSystemStateChange(SYSTEM_STATE_CHANGE_MANAGED.SESSION_LOGOFF);
            Assert.Equal(APPLICATION_STATE.AS_DISCONNECTED, appState.VpnState);

            MngdComponent.Instance.ConnectVPN();
            MngdComponent.Instance.OnSystemStateChange(SYSTEM_STATE_CHANGE_MANAGED.SYSTEM_SHUTDOWN);
            Assert.Equal(APPLICATION_STATE.AS_DISCONNECTED, appState.VpnState);
        }
    }
}
