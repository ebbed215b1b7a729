/*
 * Checks the gateway list page, which draws on two sources: an admin list in a binary registry
 * value under HKLM, and the user's list in a file, with the user's selected index in HKCU. The
 * constructor writes these fresh before every test and Dispose removes the keys and the file, so
 * one test's edits never reach another. Tests start the program anew, some of them twice, so that
 * what a second start reads back is what the first one persisted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using pelteNo.Utility;
using pelteNo.View;
using Xunit;

namespace pelteNo.Tests
{
    /// <summary>
    /// One admin gateway in HKLM, beside one with a blank name that the list leaves out, and three
    /// of the user's in the user file, the third active.
    /// </summary>
    public class GatewayTests : IDisposable
    {
        /// <summary>
        /// The same subkey is used under both hives, and Dispose deletes its parent from each.
        /// </summary>
        const string KeyPath = @"SOFTWARE\pelteNo\VIA";
        readonly string userFile = Program.UserGatewayFile;

        static string Encoded(params string[] names)
        {
            string xml = "<MultiProfileConfig Version=\"1\"><VPNServerList>" +
                string.Concat(names.Select(n => "<VPNController><Name>" + n + "</Name><URL>https://" + n.ToLower() + ".example.test</URL></VPNController>")) +
                "</VPNServerList></MultiProfileConfig>";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));
        }

        public GatewayTests()
        {
            using (RegistryKey admin = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                // The admin value is binary and holds the Base64 text's UTF-8 bytes, not the XML
                // itself. The empty name gives the blank entry the list leaves out.
                admin.SetValue("GatewayList", Encoding.UTF8.GetBytes(Encoded("Admin", "")), RegistryValueKind.Binary);
            }
            using (RegistryKey user = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                // Indexes count the admin entry first (Admin 0, First 1, Second 2, Third 3), so 3
                // makes Third the active gateway.
                user.SetValue("SelectedControllerIndex", 3, RegistryValueKind.DWord);
            }
            // The user file holds the Base64 text as written here.
            File.WriteAllText(userFile, Encoded("First", "Second", "Third"));
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\pelteNo");
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\pelteNo");
            File.Delete(userFile);
        }

        [Fact]
        public void AdminThenUserGatewaysLoadAndAnEditAndADeletePersist()
        {
            Pages pages = Program.Start();
            MultiControllerViewModel gateways = pages.Page<MultiControllerViewModel>();
            Assert.Equal(new[] { "Admin", "First", "Second", "Third" }, gateways.Controllers.Select(c => c.Name));
            Assert.Equal(3, gateways.UserSelectedItem);

            // With gateways present, the status page's VPN command is expected to bring up the
            // gateway page.
            pages.Page<VPNStatusPageViewModel>().VPNCmd.Execute(null);
            Assert.Same(gateways, ViaAppState.GetInstance.CurrentVisiblePage);

            List<string> changed = new List<string>();
            gateways.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            gateways.SelectionIndex = 2;
            // The row's edit and delete buttons show by IsItemSelected.
            Assert.Contains("IsItemSelected", changed);
            Assert.False(gateways.IsItemSelected);
            gateways.CmdEditControllerEntry.Execute(null);
            ControllerAddEditPageViewModel edit = pages.Page<ControllerAddEditPageViewModel>();
            Assert.Equal("Second", edit.ControllerName);
            edit.ControllerUrl = "https://second.example.test/edited";
            // Saving writes the user list, and the restart further down reads the edited URL back.
            edit.CmdSave.Execute(null);

            gateways.SelectionIndex = 1;
            // Index 1 is First. Deletion waits for a confirming command, whose argument is the
            // text "True".
            gateways.CmdDeleteControllerEntry.Execute(null);
            Assert.Equal("First", gateways.ControllerToBeDeleted);
            gateways.CmdDeletionConfirmed.Execute("True");
            // First lay before the active Third, so removing it moves the active index from 3 to
            // 2.
            Assert.Equal(2, gateways.UserSelectedItem);
            // The saved file is checked not to hold the XML as plain text.
            Assert.DoesNotContain("<MultiProfileConfig", File.ReadAllText(userFile));

            // A fresh start rereads the registry and the file.
            gateways = Program.Start().Page<MultiControllerViewModel>();
            Assert.Equal(new[] { "Admin", "Second", "Third" }, gateways.Controllers.Select(c => c.Name));
            Assert.Equal("https://second.example.test/edited", gateways.Controllers[1].URL);
            Assert.Equal(2, gateways.UserSelectedItem);
        }

        [Fact]
        public void DeletingTheSelectedGatewayLeavesNoneSelected()
        {
            MultiControllerViewModel gateways = Program.Start().Page<MultiControllerViewModel>();

            // Deletes the active entry, index 3, directly on the container. Both the container and
            // the page should then report -1.
            MultiProfileConfigContainer.Instance.DeleteControllerEntry(3);
            Assert.Equal(-1, MultiProfileConfigContainer.Instance.SelectedControllerIndex);
            Assert.Equal(-1, gateways.UserSelectedItem);
        }

        [Fact]
        public void AnAdminListThatCannotBeReadIsLeftOutAndTheUsersGatewaysStillLoad()
        {
            using (RegistryKey admin = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                // Replaces the binary value with a string one, which the loader is expected not to
                // read as the admin list.
                admin.SetValue("GatewayList", Encoded("Admin"), RegistryValueKind.String);
            }

            MultiControllerViewModel gateways = Program.Start().Page<MultiControllerViewModel>();
            Assert.Equal(new[] { "First", "Second", "Third" }, gateways.Controllers.Select(c => c.Name));
        }

        [Fact]
        public void TheStatusPagesLeftButtonOpensTheGatewaysOverIt()
        {
            Program.Start();
            ViaAppState appState = ViaAppState.GetInstance;
            Program.Download("none");
            // After a download, the status page's left button is named for the gateway list.
            Assert.Equal("MultiProfileController", appState.LeftBtnName);

            appState.CurrentVisiblePage.OnLeftCmd();
            MultiControllerViewModel gateways = Assert.IsType<MultiControllerViewModel>(appState.CurrentVisiblePage);
            Assert.True(gateways.IsPagePushed);
        }

        [Fact]
        public void NeitherAnAdminEntryNorTheActiveOneNorNoSelectionCanBeEditedOrDeleted()
        {
            MultiControllerViewModel gateways = Program.Start().Page<MultiControllerViewModel>();

            // -1 is no selection, 0 the admin entry and 3 the active one. Of the indexes tried,
            // only 1, a user entry that is not active, allows edit and delete.
            foreach (int index in new[] { -1, 0, 3 })
            {
                gateways.SelectionIndex = index;
                Assert.False(gateways.CmdEditControllerEntry.CanExecute(null));
                Assert.False(gateways.CmdDeleteControllerEntry.CanExecute(null));
            }
            gateways.SelectionIndex = 1;
            Assert.True(gateways.CmdEditControllerEntry.CanExecute(null));
            Assert.True(gateways.CmdDeleteControllerEntry.CanExecute(null));
        }

        [Fact]
        public void OkNeedsASelectionAndNoPendingDownloadAndForTheActiveGatewayLeaveToConnect()
        {
            MultiControllerViewModel gateways = Program.Start().Page<MultiControllerViewModel>();

            gateways.SelectionIndex = -1;
            Assert.False(gateways.CmdOK.CanExecute(null));
            gateways.SelectionIndex = 1;
            Assert.True(gateways.CmdOK.CanExecute(null));
            // A pending download blocks OK even with a valid selection. The flag is reset
            // afterwards because the singleton lives on for the rest of the test.
            UserProfile.GetInstance.IsDownloadRequestInProgress = true;
            Assert.False(gateways.CmdOK.CanExecute(null));
            UserProfile.GetInstance.IsDownloadRequestInProgress = false;

            // The active gateway, index 3, can be confirmed until the app state forbids
            // connecting.
            gateways.SelectionIndex = 3;
            Assert.True(gateways.CmdOK.CanExecute(null));
            ViaAppState.GetInstance.AllowUserToConnect = false;
            Assert.False(gateways.CmdOK.CanExecute(null));
        }
    }
}
