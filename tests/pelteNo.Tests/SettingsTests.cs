/*
 * Checks the settings page and its tabs after a fresh start: pushing settings over the status page
 * and returning, the profile tab's property pages and clearing, the network tab's figures, and the
 * log tab's send and clear. Tabs are found by type in TabItemContainer through Program.Tab, which
 * expects exactly one tab of each type. The profile and network tests download and connect first,
 * since those tabs fill from the engine's replies.
 */
using System.IO;
using System.Linq;
using pelteNo.Utility;
using pelteNo.View;
using VIAPluginBridge;
using Xunit;

namespace pelteNo.Tests
{
    public class SettingsTests
    {
        readonly Pages pages = Program.Start();
        readonly ViaAppState appState = ViaAppState.GetInstance;

        [Fact]
        public void SettingsArePushedOverTheStatusPageAndDoneReturns()
        {
            // The status page's right button pushes settings, and settings' own right button reads
            // Done and pops it again.
            pages.Page<VPNStatusPageViewModel>().OnRightCmd();
            SettingsViewModel settings = pages.Page<SettingsViewModel>();
            Assert.Same(settings, appState.CurrentVisiblePage);
            Assert.True(settings.IsPagePushed);
            Assert.Equal("Done", appState.RightBtnName);

            settings.OnRightCmd();
            Assert.IsType<VPNStatusPageViewModel>(appState.CurrentVisiblePage);
            Assert.False(settings.IsPagePushed);
        }

        [Fact]
        public void TheProfileTabFillsFromTheEngineOpensItsPropertiesAndClears()
        {
            // A certificate profile is used so that its Certificate property below has a list, and
            // index 0 is the certificate that connects.
            Program.Download("certificate");
            pages.Page<VPNStatusPageViewModel>().VPNCmd.Execute(null);
            pages.Page<CertificateSelectionViewModel>().SelectedIndex = 0;
            pages.Page<CertificateSelectionViewModel>().OnRightCmd();
            VPNProfileViewModel profileTab = Program.Tab<VPNProfileViewModel>();
            VPNProfile profile = Assert.Single(profileTab.VPNProfContainer.VPNProfileList);
            Assert.Equal("certificate", profile.ProfileName);
            // Reopens settings so that each property page opens over it and returns to it.
            pages.Page<VPNStatusPageViewModel>().OnRightCmd();

            profileTab.ProfilePropertyCmd.Execute(profile.ProfileDtls.First(p => p.PropertyName == "Server"));
            Assert.Equal(ViaPages.PageProfileProperty, appState.CurrentVisiblePage.PageID);
            Assert.Equal("Server", appState.PageName);
            // The Server property page lists one entry, the gateway URL.
            Assert.Equal(Program.Url, Assert.Single(profileTab.VPNProfContainer.ProfileProperty.PropList).Name);
            appState.CurrentVisiblePage.OnRightCmd();
            Assert.Equal(ViaPages.PageSetting, appState.CurrentVisiblePage.PageID);

            profileTab.ProfilePropertyCmd.Execute(profile.ProfileDtls.First(p => p.PropertyName == "Certificate"));
            Assert.Equal(ViaPages.PageProfileCertificate, appState.CurrentVisiblePage.PageID);
            Assert.Equal(2, profileTab.VPNProfContainer.ProfileProperty.CertList.Count);
            appState.CurrentVisiblePage.OnLeftCmd();

            // Clearing is refused while connected and allowed once disconnected.
            Assert.False(profileTab.ClearProfiles.CanExecute(null));
            MngdComponent.Instance.DisconnectVPN();
            Assert.True(profileTab.ClearProfiles.CanExecute(null));
            profileTab.ClearProfiles.Execute(null);
            Assert.Empty(profileTab.VPNProfContainer.VPNProfileList);
            // Clearing empties the profile list, removes the profile tab and leaves the app with
            // no profile, on the status page.
            Assert.DoesNotContain(profileTab, TabItemContainer.Instance.TabViewModels);
            Assert.Equal(APPLICATION_STATE.AS_NOPROFILE, appState.VpnState);
            Assert.IsType<VPNStatusPageViewModel>(appState.CurrentVisiblePage);
        }

        [Fact]
        public void TheNetworkTabShowsTheConnectionAndItsUpdates()
        {
            Program.Download("none");
            pages.Page<VPNStatusPageViewModel>().VPNCmd.Execute(null);

            NetworkViewModel networkTab = Program.Tab<NetworkViewModel>();
            Assert.Equal("gw.example.test", networkTab.NetworkInfo.RemoteIP);
            // Rows are read by position: row 4 must equal the local IP and row 7 must not be
            // empty.
            Assert.Equal(networkTab.NetworkInfo.LocalIP, networkTab.NwAttributeList[4].Value);
            Assert.NotEqual("", networkTab.NwAttributeList[7].Value);
            Assert.Equal(NETWORK_TRUSTINESS.NETWORK_UNTRUSTED, appState.NetworkType);

            VPNProfileViewModel profileTab = Program.Tab<VPNProfileViewModel>();
            Assert.True(profileTab.RefreshProfileCmd.CanExecute(null));
            profileTab.RefreshProfileCmd.Execute(null);
            // After a refresh, row 6 starts with "1/", and the refresh no longer counts as in
            // progress once the command returns.
            Assert.StartsWith("1/", networkTab.NwAttributeList[6].Value);
            Assert.False(appState.IsRefreshProfileInProgress);
        }

        [Fact]
        public void TheLogTabSendsAndClearsTheEngineLog()
        {
            LogViewModel logTab = Program.Tab<LogViewModel>();
            // A marker line makes the log's content checkable.
            Logger.DebugPrint(LOG_LEVEL.INFO, DEBUG_FLAGS.DBG_UI, "log tab marker");

            logTab.SendLogsCmd.Execute(null);
            // The sent copy is a separate file in the working directory, and each log line carries
            // the calling file and method, as the first assert shows.
            Assert.Contains("SettingsTests.cs:TheLogTabSendsAndClearsTheEngineLog:", File.ReadAllText("VIAPlugin.log.sent"));
            Assert.Contains("log tab marker", File.ReadAllText("VIAPlugin.log.sent"));
            logTab.ClearLogsCmd.Execute(null);
            // Clearing removes the marker from the live log.
            Assert.DoesNotContain("log tab marker", File.ReadAllText("VIAPlugin.log"));
        }
    }
}
