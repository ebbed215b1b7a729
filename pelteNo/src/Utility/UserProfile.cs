/*
 * Holds, as one lazily created shared object, the form a profile download is built from: the
 * gateway address, the credentials, the profile and authentication options, and flags for a
 * download or a cancel in progress. VpnUrl, UserName and both flags raise change notifications, so
 * bound controls follow them. The other fields are plain properties, and Reset clears every one of
 * them.
 */
namespace pelteNo.Utility
{
    /// <summary>
    /// The fields of one profile download, shared by the download, gateway, profile selection and
    /// XAuth pages.
    /// </summary>
    public class UserProfile : PropertyChangeNotifier
    {
        /// <summary>
        /// Created on the first GetInstance read; all pages sharing the form then read the same
        /// object.
        /// </summary>
        private static UserProfile _instance;

        private string _vpnUrl;
        private string _userName;
        private bool _isDownloadRequestInProgress;
        private bool _isCancelRequestInProgress;

        private UserProfile()
        {
        }

        public static UserProfile GetInstance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UserProfile();
                }
                return _instance;
            }
        }

        public string VpnUrl
        {
            get { return _vpnUrl; }
            set { _vpnUrl = value; OnPropertyChanged("VpnUrl"); }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; OnPropertyChanged("UserName"); }
        }

        /// <summary>
        /// These auto-properties raise no notification, so a change made in code does not update
        /// controls bound to them.
        /// </summary>
        public string Password { get; set; }
        public string Profile { get; set; }
        public int AuthType { get; set; }
        public string EncodeType { get; set; }
        public string CertFilteringCriteria { get; set; }
        public int CertAuthPort { get; set; }

        public bool IsDownloadRequestInProgress
        {
            get { return _isDownloadRequestInProgress; }
            set { _isDownloadRequestInProgress = value; OnPropertyChanged("IsDownloadRequestInProgress"); }
        }

        public bool IsCancelRequestInProgress
        {
            get { return _isCancelRequestInProgress; }
            set { _isCancelRequestInProgress = value; OnPropertyChanged("IsCancelRequestInProgress"); }
        }

        /// <summary>
        /// Clears the form and the download flags for a new download.
        /// </summary>
        public void Reset()
        {
            // Goes through the setters, so the notifying properties raise their change events and
            // bound fields clear too.
            VpnUrl = null;
            UserName = null;
            Password = null;
            Profile = null;
            AuthType = 0;
            EncodeType = null;
            CertFilteringCriteria = null;
            CertAuthPort = 0;
            IsDownloadRequestInProgress = false;
            IsCancelRequestInProgress = false;
        }
    }
}
