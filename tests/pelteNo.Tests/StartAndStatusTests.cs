/*
 * Checks with xUnit that starting the program ends on the VPN status page, and that engine
 * replies, the status command and the tray click follow the VPN state. Both tests share the
 * ViaAppState singleton and set the downloaded profile through Program.Download before acting.
 */
using pelteNo.Utility;
using pelteNo.View;
using Xunit;

namespace pelteNo.Tests
{
    public class StartAndStatusTests
    {
        [Fact]
        public void StartEndsOnTheStatusPageWithTheEngineReplyForItsState()
        {
            Pages pages = Program.Start();

            // Start alone records one reply, and later replies append to this same list.
            Assert.Equal(new[] { "Download Profile" }, pages.InitReplies);
            Assert.IsType<VPNStatusPageViewModel>(ViaAppState.GetInstance.CurrentVisiblePage);
            Assert.Equal("Setting", ViaAppState.GetInstance.RightBtnName);
            // No saved gateways to open.
            Assert.Null(ViaAppState.GetInstance.LeftBtnName);

            Program.Download("xauth");
            MngdComponent.Instance.InitializePlugin();
            MngdComponent.Instance.ConnectVPN();
            // Each InitializePlugin call adds one reply for the state at that moment: disconnected
            // after the download, then another after ConnectVPN.
            MngdComponent.Instance.InitializePlugin();
            Assert.Equal(new[] { "Download Profile", "Disconnected", "Launching Profi" }, pages.InitReplies);
        }

        [Fact]
        public void TheStatusButtonAndTheTrayConnectDisconnectAndCancelByState()
        {
            Pages pages = Program.Start();
            ViaAppState appState = ViaAppState.GetInstance;
            VPNStatusPageViewModel status = pages.Page<VPNStatusPageViewModel>();
            ISystemTrayAppStatus tray = status;
            Program.Download("none");
            Assert.Equal(APPLICATION_STATE.AS_DISCONNECTED, appState.VpnState);

            status.VPNCmd.Execute(null);
            Assert.Equal(APPLICATION_STATE.AS_CONNECTED, appState.VpnState);

            // With disconnecting disallowed, the command leaves a connected state unchanged.
            appState.AllowUserToDisconnect = false;
            status.VPNCmd.Execute(null);
            Assert.Equal(APPLICATION_STATE.AS_CONNECTED, appState.VpnState);
            // The singleton keeps permissions, so they are restored before later steps.
            appState.AllowUserToDisconnect = true;
            tray.OnSystemTrayClick();
            Assert.Equal(APPLICATION_STATE.AS_DISCONNECTED, appState.VpnState);

            appState.AllowUserToConnect = false;
            status.VPNCmd.Execute(null);
            Assert.Equal(APPLICATION_STATE.AS_DISCONNECTED, appState.VpnState);
            appState.AllowUserToConnect = true;

            // The xauth profile stops at connecting, and a second click cancels back to
            // disconnected.
            Program.Download("xauth");
            tray.OnSystemTrayClick();
            Assert.Equal(APPLICATION_STATE.AS_CONNECTING, appState.VpnState);
            tray.OnSystemTrayClick();
            Assert.Equal(APPLICATION_STATE.AS_DISCONNECTED, appState.VpnState);
        }
    }
}
