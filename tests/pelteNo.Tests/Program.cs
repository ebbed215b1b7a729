using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using pelteNo.Utility;
using pelteNo.View;
using VIAPluginBridge;
using Xunit;

namespace pelteNo.Tests
{
    /// <summary>
    /// Starts the program's classes as App and MainWindow join them, each time as a new process
    /// would: its singletons made anew, the engine holding no profile, no UI thread.
    /// </summary>
    static class Program
    {
        public const string Url = "https://gw.example.test/vpn";

        static Program()
        {
            // The user gateway file goes under a folder of the tests' own.
            string folder = Path.Combine(Path.GetTempPath(), "pelteNo-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        /// <summary>
        /// Where MultiProfileConfigContainer keeps the user's gateways.
        /// </summary>
        public static string UserGatewayFile
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\pelteNo\pelteNo\UserGatewayList.dat"; }
        }

        public static IViaPlugin Engine
        {
            get { return PluginFactory.GetViaPlugInterface(); }
        }

        public static Pages Start()
        {
            Engine.SetResponseHandler(null);
            foreach (Type type in new[] { typeof(ViaAppState), typeof(UserProfile), typeof(MngdComponent), typeof(TabItemContainer) })
            {
                Anew(type, "_instance");
            }
            Anew(typeof(MultiProfileConfigContainer), "_sThisObj");
            Anew(typeof(NetworkInformation), "_sNetworkInformationInstance");
            VPNProfileContainer.VPNProfContnrInstance = null;
            SynchronizationContext.SetSynchronizationContext(null);

            // The engine starts without a profile.
            MngdComponent.Instance.ClearVPNProfiles();

            // App.OnStartup, the main window's pages, and the engine's initialisation once the
            // window is loaded, which ends on the status page.
            Assert.True(MngdComponent.Instance.PreInitialize());
            Pages pages = new Pages();
            ViaAppState.GetInstance.ShowPage(ViaPages.PageInit, false);
            MngdComponent.Instance.InitStateResponse = reply => pages.InitReplies.Add((string)reply);
            MngdComponent.Instance.InitializePlugin();
            ViaAppState.GetInstance.ShowPage(ViaPages.PageVPNStatus, false);
            return pages;
        }

        static void Anew(Type type, string field)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }


        public static T Tab<T>() where T : ISettingPage
        {
            return TabItemContainer.Instance.TabViewModels.OfType<T>().Single();
        }

        /// <summary>
        /// A profile of the engine's, whose name gives its auth type.
        /// </summary>
        public static void Download(string profile)
        {
            MngdComponent.Instance.DownloadProfile(Url, "alice", "secret", profile, 0, "utf-8", "", 0);
        }
    }

    /// <summary>
    /// The pages MainWindowViewModel makes and finds, but the download page: that view model
    /// holds a field of a WPF type, so under Mono neither it nor MainWindowViewModel can be made.
    /// </summary>
    class Pages : IViewModelManager
    {
        public List<IPageViewModel> List;
        public List<string> InitReplies = new List<string>();

        public Pages()
        {
            ViaAppState.GetInstance.ViewModelManager = this;
            List = new List<IPageViewModel>
            {
                new InitializingViewModel(this), new VPNStatusPageViewModel(this), new SettingsViewModel(this),
                new VPNProfilePropertyViewModel(this), new ProfileCertificateViewModel(this), new ProfileSelectionViewModel(this),
                new CertificateSelectionViewModel(this), new BannerPageViewModel(this), new MultiControllerViewModel(this),
                new ControllerAddEditPageViewModel(this), new XAuthPageViewModel(this), new SAMLViewModel(this)
            };
        }

        public T Page<T>() where T : IPageViewModel
        {
            return List.OfType<T>().First();
        }

        public IPageViewModel GetPage(ViaPages pageId)
        {
            return List.Find(vm => vm.PageID == pageId);
        }

        public void SendMessage(ViaPages pageId, ViewModelMessage message)
        {
            GetPage(pageId).ReceiveMessage(message);
        }
    }

    /// <summary>
    /// What the password control hands to a command.
    /// </summary>
    class TypedPassword : IGetPassword
    {
        private SecureString _password = new SecureString();

        public TypedPassword(string text)
        {
            foreach (char c in text)
            {
                _password.AppendChar(c);
            }
        }

        public SecureString Password
        {
            get { return _password; }
        }

        public void ClearContents()
        {
            _password.Clear();
        }
    }
}
