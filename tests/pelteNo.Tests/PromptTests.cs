/*
 * Connects with profiles whose names choose the auth type the engine prompts for, answers each
 * prompt through its page or the managed component, and checks the resulting VPN state, visible
 * page and error text. Connect downloads the named profile and runs the status page's VPN command.
 * Several tests connect twice, disconnecting or failing in between, so that both the accepting and
 * the refusing answer are covered after one fresh start.
 */
using System.Collections.Generic;
using System.Linq;
using pelteNo.Utility;
using pelteNo.View;
using VIAPluginBridge;
using Xunit;

namespace pelteNo.Tests
{
    /// <summary>
    /// Connecting with a profile whose auth type makes the engine prompt, and the answers.
    /// </summary>
    public class PromptTests
    {
        readonly Pages pages = Program.Start();
        readonly ViaAppState appState = ViaAppState.GetInstance;

        /// <summary>
        /// Called again within a test with the same profile name to reach the prompt a second time.
        /// </summary>
        void Connect(string profile)
        {
            Program.Download(profile);
            pages.Page<VPNStatusPageViewModel>().VPNCmd.Execute(null);
        }

        [Fact]
        public void XAuthProceedConnectsAndCancelDisconnectsWithAMessage()
        {
            XAuthPageViewModel xauth = pages.Page<XAuthPageViewModel>();
            Connect("xauth");
            Assert.Same(xauth, appState.CurrentVisiblePage);
            // While the XAuth page waits for credentials the plugin state is blocked temporarily,
            // and proceeding sets it back to running.
            Assert.Equal(ViaPluginState.PLUGIN_BLOCKED_TEMPORARILY, appState.PluginState);

            xauth.UserName = "alice";
            // The password reaches the command as the password control hands it over, wrapped in a
            // SecureString.
            xauth.CmdProceed.Execute(new TypedPassword("secret"));
            Assert.Equal(APPLICATION_STATE.AS_CONNECTED, appState.VpnState);
            Assert.Equal(ViaPluginState.PLUGIN_RUNNING, appState.PluginState);
            Assert.IsType<VPNStatusPageViewModel>(appState.CurrentVisiblePage);

            MngdComponent.Instance.DisconnectVPN();
            Connect("xauth");
            xauth.CmdCancelXAuth.Execute(null);
            Assert.Equal(APPLICATION_STATE.AS_DISCONNECTED, appState.VpnState);
            Assert.Equal("Authentication cancelled", appState.ErrMsg);
            // Closing the error clears ShowErrMsg.
            appState.CloseErrMessage();
            Assert.False(appState.ShowErrMsg);
        }

        [Fact]
        public void ThePinPromptCarriesTheEngineTextAndItsAnswersReachTheEngine()
        {
            Connect("pin");
            Assert.True(appState.IsPinRequired);
            Assert.Equal("Enter the PIN for pin", appState.strMsg);
            // The first argument picks the answer: 0 sends the PIN and connects, while 1, used on
            // the second connect below, cancels.
            MngdComponent.Instance.OnUserPin(0, "1234");
            Assert.Equal(APPLICATION_STATE.AS_CONNECTED, appState.VpnState);

            MngdComponent.Instance.DisconnectVPN();
            Connect("pin");
            MngdComponent.Instance.OnUserPin(1, " ");
            Assert.Equal("PIN entry cancelled", appState.ErrMsg);
        }

        [Fact]
        public void AnInternetErrorIsShownAndContinueAndCancelReachTheEngine()
        {
            List<string> replies = new List<string>();
            // Collects the message of each profile status reply. The downloads below name no host,
            // so the engine raises an internet error in place of a profile.
            MngdComponent.Instance.UserProfileStatusHandler = (operation, status, message) => replies.Add(message);

            MngdComponent.Instance.DownloadProfile("https://", "", "", "", 0, "utf-8", "", 0);
            Assert.True(appState.InternetError);
            // 0 continues and 1 cancels, and each answer yields one status message, in this order.
            MngdComponent.Instance.OnInternetErrResponse(0);
            MngdComponent.Instance.DownloadProfile("https://", "", "", "", 0, "utf-8", "", 0);
            MngdComponent.Instance.OnInternetErrResponse(1);

            Assert.Equal(new[] { "The gateway cannot be reached", "Download cancelled" }, replies);
        }

        [Fact]
        public void TheChosenCertificateConnectsAndAnExpiredOneFails()
        {
            CertificateSelectionViewModel selection = pages.Page<CertificateSelectionViewModel>();
            Connect("certificate");
            Assert.Same(selection, appState.CurrentVisiblePage);
            Assert.Equal(new[] { "This certificate is valid", "This certificate is expired" }, selection.Certificates.Select(c => c.Line4));

            // Index 1 is the expired certificate, going by Line4 above. Confirming it with the
            // right button fails with an error and returns to the status page.
            selection.SelectedIndex = 1;
            selection.OnRightCmd();
            Assert.Equal("The selected certificate has expired", appState.ErrMsg);
            Assert.IsType<VPNStatusPageViewModel>(appState.CurrentVisiblePage);

            Connect("certificate");
            selection.SelectedIndex = 0;
            selection.OnRightCmd();
            Assert.Equal(APPLICATION_STATE.AS_CONNECTED, appState.VpnState);
        }

        [Fact]
        public void TheBannerIsShownAndAgreeingConnects()
        {
            BannerPageViewModel banner = pages.Page<BannerPageViewModel>();
            Connect("banner");
            Assert.Same(banner, appState.CurrentVisiblePage);
            Assert.Contains("gw.example.test", banner.BannerText);
            // On the banner page the right button reads Agree, and the left one declines.
            Assert.Equal("Agree", appState.RightBtnName);

            banner.OnLeftCmd();
            Assert.Equal("The banner was declined", appState.ErrMsg);

            Connect("banner");
            banner.OnRightCmd();
            Assert.Equal(APPLICATION_STATE.AS_CONNECTED, appState.VpnState);
        }

        [Fact]
        public void TheSamlRequestIsPostedOnceThePageLoadsAndItsResultSignsIn()
        {
            SAMLViewModel saml = pages.Page<SAMLViewModel>();
            Connect("saml");
            Assert.Same(saml, appState.CurrentVisiblePage);
            Assert.True(appState.IsXAuthSAMLRequired);

            string posted = null;
            // Setting the handler triggers the post of the pending request, so posted is filled
            // before the assert, with the URL, the result URL and the form data joined by spaces.
            saml.NavigateHandler = (url, urlResult, controller, data) => posted = url + " " + urlResult + " " + data;
            Assert.Equal(Program.Url + "/saml/login " + Program.Url + "/saml/result profile=saml&user=alice", posted);

            // Status 0 with a user and a token completes the sign-in.
            saml.SAMLFlowCompleted(0, "alice", "token");
            Assert.Equal(APPLICATION_STATE.AS_CONNECTED, appState.VpnState);
            Assert.IsType<VPNStatusPageViewModel>(appState.CurrentVisiblePage);
        }
    }
}
