using System.Collections.ObjectModel;
using System.Windows.Input;
using pelteNo.Utility;
using VIAPluginBridge;

namespace pelteNo.View
{
    /// <summary>
    /// The auth profiles a gateway offers; the one chosen is downloaded. Pushed over the download
    /// or gateway page, which then handles the download's outcome.
    /// </summary>
    class ProfileSelectionViewModel : BasePageViewModel
    {
        // As Property items, whose name and description views can bind.
        private ObservableCollection<Property> _authProfiles = new ObservableCollection<Property>();
        private string _serverName;
        private ICommand _selectProfileCmd;

        public ProfileSelectionViewModel(IViewModelManager vmManager)
            : base(vmManager)
        {
            MngdComponent.Instance.AuthProfileListHandler = list =>
            {
                ServerName = list.connectingServerName;
                _authProfiles.Clear();
                list.authProfiles.ForEach(p => _authProfiles.Add(new Property(new PropertyManaged { Name = p.name, Description = p.description })));
            };
        }

        public ObservableCollection<Property> AuthProfiles
        {
            get { return _authProfiles; }
        }

        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; OnPropertyChanged("ServerName"); }
        }

        /// <summary>
        /// The parameter is the chosen auth profile.
        /// </summary>
        public ICommand SelectProfileCmd
        {
            get
            {
                if (_selectProfileCmd == null)
                {
                    _selectProfileCmd = new DelegateCommand(p => OnProfileSelected(p as Property));
                }
                return _selectProfileCmd;
            }
        }

        void OnProfileSelected(Property authProfile)
        {
            if (authProfile == null)
            {
                return;
            }
            Logger.DebugPrint(LOG_LEVEL.INFO, DEBUG_FLAGS.APR_COMMON, "User selected the auth profile " + authProfile.Name);
            ViaAppState.GetInstance.PopPage();
            UserProfile user = UserProfile.GetInstance;
            user.Profile = authProfile.Name;
            user.IsDownloadRequestInProgress = true;
            MngdComponent.Instance.DownloadProfile(user.VpnUrl, user.UserName, user.Password, user.Profile,
                                                   user.AuthType, user.EncodeType, user.CertFilteringCriteria, user.CertAuthPort);
        }

        public override string Name
        {
            get { return "Select Profile"; }
        }

        public override string LeftBtnName
        {
            get { return "Cancel"; }
        }

        /// <summary>
        /// Cancel stops the download and goes back to the page beneath.
        /// </summary>
        public override void OnLeftCmd()
        {
            ViaAppState.GetInstance.PopPage();
            MngdComponent.Instance.CancelDownloadProfile();
        }

        public override ViaPages PageID
        {
            get { return ViaPages.PageProfileSelection; }
        }
    }
}
