/*
 * Backs the VPN profile settings page with commands to clear all profiles, refresh the profile,
 * and open a detail page for one profile property or its certificates. All view model instances
 * share one VPNProfileContainer singleton, which holds the profile list and the ProfileProperty
 * that the detail pages display. OnPropertySelection copies the chosen property into that shared
 * object first and only then navigates, so the target page finds its data already in place.
 * Certificate and Property are display copies built from each other or from the bridge's managed
 * types, and Certificate precomputes four text lines for display. A generic ForEach extension
 * applies an action to each element of any IEnumerable.
 */
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using pelteNo.Utility;
using System.Windows;
using VIAPluginBridge;
using System.Security.Cryptography.X509Certificates;
using System;

namespace pelteNo.View
{
    /// <summary>
    /// Settings page listed under the name "VPN Profile". Its commands check ViaAppState to decide
    /// whether they are enabled, and call MngdComponent to do the work.
    /// </summary>
    class VPNProfileViewModel : ISettingPage
    {
        private ICommand clearProfiles;
        private ICommand _refreshProfile;
        private ICommand profilePropertyCmd;
        VPNProfilePropertyViewModel _propertyPage;
        ProfileCertificateViewModel _certificatePage;
        ViaAppState _viaAppState;
        private VPNProfileContainer _vpnProfContainer; 
        public VPNProfileContainer VPNProfContainer
        {
            get { return _vpnProfContainer; }
            set { _vpnProfContainer = value; }
        }       
        /// <summary>
        /// Cached reference to the shared managed component; it is used for clearing and refreshing
        /// profiles.
        /// </summary>
        MngdComponent mngdComp = MngdComponent.Instance;
        /// <summary>
        /// Binds to the shared container and app state at construction, so a container set later
        /// through VPNProfContnrInstance does not reach an instance that already exists.
        /// </summary>
        public VPNProfileViewModel()
        {
            _vpnProfContainer = VPNProfileContainer.VPNProfContnrInstance;
            _viaAppState = ViaAppState.GetInstance;
        }
        #region Interface Properties

        public string Name
        {
            get { return "VPN Profile"; }
        }

        public string Logo
        {
            get { return "7"; }


        }
        public string AccessibleName
        {
            get { return "VPN Profiles Image"; }
        }
        #endregion
        public ViaAppState AppState { get { return _viaAppState; } set { _viaAppState = value; }
        }
        public ICommand ClearProfiles
        {
            get
            {
                if (clearProfiles == null)
                {
                    // Clearing is enabled only when settings are not locked down, the VPN is not
                    // connected, connecting or disconnecting, and network trustiness is known. A
                    // disconnected VPN therefore allows it.
                    clearProfiles = new DelegateCommand(
                   (p) => OnCmdClearProfiles(),
                   (p) => (!_viaAppState.IsSettingLockedDown && //Not in lockedDown state 
                               _viaAppState.VpnState != APPLICATION_STATE.AS_CONNECTED && 
                               _viaAppState.VpnState != APPLICATION_STATE.AS_CONNECTING && 
                               _viaAppState.VpnState != APPLICATION_STATE.AS_DISCONNECTING &&
                               _viaAppState.NetworkType != NETWORK_TRUSTINESS.NETWORK_TRUSTINESS_UNKNOWN)  //already configured. 
   
                    );
                }

                return clearProfiles;
            }
        }

        public ICommand RefreshProfileCmd
        {
            get
            {
                if (_refreshProfile == null)
                {
                    // Whether refresh is enabled is decided by OnVPNStateRefreshProfile, which the
                    // view can re-query as the state changes.
                    _refreshProfile = new DelegateCommand(
                   (p) => OnCmdRefreshProfile(),
                   (p) => OnVPNStateRefreshProfile()
                    );
                }

                return _refreshProfile;
            }
            set
            {
                _refreshProfile = value;
            }
        }
        public ICommand ProfilePropertyCmd
        {
            get
            {
                if (profilePropertyCmd == null)
                {
                    // There is no can-execute check, and the parameter is cast to ProfileProperty
                    // before OnPropertySelection's try block. A null parameter passes the cast but
                    // then fails inside the try, where the error is logged.
                    profilePropertyCmd = new DelegateCommand(
                   (p) => OnPropertySelection((ProfileProperty)p)
                    );
                }

                return profilePropertyCmd;
            }
            set
            {
                profilePropertyCmd = value;
            }
        }
        /// <summary>
        /// Copies the selected property into the shared container's ProfileProperty and then shows
        /// the matching detail page. The existing lists are cleared and refilled instead of
        /// replaced, so views already bound to the same ObservableCollection instances receive
        /// change notifications.
        /// </summary>
        void OnPropertySelection(ProfileProperty profileProperty)
        {
            try
            {
                if (_vpnProfContainer.ProfileProperty != null)
                {
                    _vpnProfContainer.ProfileProperty.PropertyName = profileProperty.PropertyName;
                    _vpnProfContainer.ProfileProperty.PropertyValue = profileProperty.PropertyValue;
                    // The name "Certificate" picks the certificate list and, further down, the
                    // certificate page. Any other name uses the property list and the property
                    // page.
                    if (profileProperty.PropertyName == "Certificate")
                    {
                        if (_vpnProfContainer.ProfileProperty.CertList == null)
                        {
                            _vpnProfContainer.ProfileProperty.CertList = new ObservableCollection<Certificate>();
                        }

                        // Clearing first stops items from an earlier selection from piling up
                        // alongside the new ones.
                        _vpnProfContainer.ProfileProperty.CertList.Clear();

                        if (profileProperty.CertList != null)
                        {
                            // Each certificate goes through the copy constructor, so the detail
                            // page holds its own objects and not the caller's.
                            profileProperty.CertList.ForEach(a => _vpnProfContainer.ProfileProperty.CertList.Add(new Certificate(a)));
                        }
                    }
                    else
                    {
                        if (_vpnProfContainer.ProfileProperty.PropList == null)
                        {
                            _vpnProfContainer.ProfileProperty.PropList = new ObservableCollection<Property>();
                        }

                        _vpnProfContainer.ProfileProperty.PropList.Clear();

                        if (profileProperty.PropList != null)
                        {
                            profileProperty.PropList.ForEach(a => _vpnProfContainer.ProfileProperty.PropList.Add(new Property(a)));
                        }
                    }

                    _vpnProfContainer.ProfileProperty.SelectedProperty = profileProperty.SelectedProperty;
                    _vpnProfContainer.ProfileProperty.SelectedProfileProperty = profileProperty;
                }

                // Navigation happens even when the container's ProfileProperty is null. In that
                // case the page shows whatever it already holds.
                if (profileProperty.PropertyName == "Certificate")
                {
                    ViaAppState.GetInstance.ShowPage(ViaPages.PageProfileCertificate, false);
                }
                else
                {
                    ViaAppState.GetInstance.ShowPage(ViaPages.PageProfileProperty, false);
                }

            }
            catch (Exception ex)
            {
                // The error is logged at verbose level and swallowed. If it happens before
                // ShowPage, no page change takes place.
                Logger.DebugPrint(LOG_LEVEL.VERBOSE, DEBUG_FLAGS.VIA_APP, "Exception occurred on profile property selection, err - " + ex.Message);
            }
        }
        /// <summary>
        /// Empties the local list and the managed component's profiles, hides the profile and
        /// network tabs, drops the current user profile and resets the controller selection to -1.
        /// It then shows the multi-controller page if any controllers remain, and the VPN status
        /// page if none do.
        /// </summary>
        public void OnCmdClearProfiles(int index = 0)
        {
            Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.VIA_APP, "User cleared the profile");

            _vpnProfContainer.VPNProfileList.Clear();
            mngdComp.ClearVPNProfiles();
            
            //Hide the tabs
            TabItemContainer.Instance.EnableProfileView = false;
            TabItemContainer.Instance.EnableNetworkView = false;
            UserProfile.GetInstance.Profile = null;

            MultiProfileConfigContainer.Instance.SelectedControllerIndex = -1;
            if (MultiProfileConfigContainer.Instance.VpnControllers.Count > 0)
            {
                ViaAppState.GetInstance.ShowPage(ViaPages.PageMultiController, true);
            }
            else
            {
                ViaAppState.GetInstance.ShowPage(ViaPages.PageVPNStatus, true);
            }
        }

        public void OnCmdRefreshProfile()
        {
            Logger.DebugPrint(LOG_LEVEL.DEBUG, DEBUG_FLAGS.VIA_APP, "User Pressed RefreshProfile from settings");
            mngdComp.RefreshVPNProfile(false);
        }
        /// <summary>
        /// Refresh requires that settings are not locked down, that no refresh is in progress, that
        /// network trustiness is known, and that the VPN is not disconnected, disconnecting or
        /// connecting. This is the reverse of clearing: with the other conditions met, AS_CONNECTED
        /// enables refresh and disables clear, while AS_DISCONNECTED does the opposite.
        /// </summary>
        public bool OnVPNStateRefreshProfile()
        {
            return (!_viaAppState.IsSettingLockedDown && // Not in lockedDown state 
                     !_viaAppState.IsRefreshProfileInProgress &&
                     _viaAppState.VpnState != APPLICATION_STATE.AS_DISCONNECTED &&
                     _viaAppState.VpnState != APPLICATION_STATE.AS_DISCONNECTING &&
                     _viaAppState.VpnState != APPLICATION_STATE.AS_CONNECTING &&
                     _viaAppState.NetworkType != NETWORK_TRUSTINESS.NETWORK_TRUSTINESS_UNKNOWN);
            }

    }

    /// <summary>
    /// Display copy of a certificate. Both constructors need Name, Issuer, Expiration and Validity
    /// to be non-null, because each is rebuilt with ToCharArray.
    /// </summary>
    public class Certificate
    {
        public string Name { get; set; }
        public StoreLocation Location { get; set; }
        public string Issuer { get; set; }
        public string Expiration { get; set; }
        public string Validity { get; set; }
        public string SerialNumber { get; set; }
        public int index { get; set; }
        public bool bSelected { get; set; }

        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }
        public string Line4 { get; set; }

        /// <summary>
        /// Builds the four display lines. Only "valid" counts as valid, and only "invalid" counts
        /// as invalid; every other Validity value is shown as expired. For example, Validity
        /// "invalid" with Expiration "X" gives Line3 "Expired: X" and Line4 "This certificate is
        /// invalid".
        /// </summary>
        void DetailsToLines()
        {
            Line1 = new string(Name.ToCharArray());
            Line2 = new string(Issuer.ToCharArray());
            Line2 = "Issued by: " + Line2;
            bool bValidCert = (Validity.CompareTo("valid") == 0);
            Line3 = new string(Expiration.ToCharArray());
            Line3 = (bValidCert) ? "Expires: " + Line3 : "Expired: " + Line3;

            Line4 = new string(Validity.ToCharArray());
            if (bValidCert) { Line4 = "This certificate is valid"; }
            else if (Validity.CompareTo("invalid") == 0) { Line4 = "This certificate is invalid"; }
            else { Line4 = "This certificate is expired"; }
        }

        public Certificate(Certificate certificate)
        {
            Name = new string(certificate.Name.ToCharArray());
            Location = certificate.Location;
            Issuer = new string(certificate.Issuer.ToCharArray());
            Expiration = new string(certificate.Expiration.ToCharArray());
            Validity = new string(certificate.Validity.ToCharArray());
            SerialNumber = certificate.SerialNumber;
            index = certificate.index;
            this.bSelected = certificate.bSelected;
            DetailsToLines();
        }

        public Certificate(CertificateManaged certificate)
        {
            Name = new string(certificate.Name.ToCharArray());
            // Casts the managed location to StoreLocation, which keeps its numeric value.
            Location = (StoreLocation)certificate.Location;
            Issuer = new string(certificate.Issuer.ToCharArray());
            Expiration = new string(certificate.Expiration.ToCharArray());
            Validity = new string(certificate.Validity.ToCharArray());
            SerialNumber = certificate.SerialNumber;
            index = certificate.index;
            this.bSelected = certificate.bSelected;
            DetailsToLines();
        }
    }
    /// <summary>
    /// Runs the action on each element in enumeration order. A null sequence throws when it is
    /// enumerated.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (T item in enumerable)
            {
                action(item);
            }
        }
    }

    /// <summary>
    /// Lazily created shared holder for the profile list and the currently selected property. Its
    /// setters raise PropertyChanged so that bound views rebind.
    /// </summary>
    class VPNProfileContainer:PropertyChangeNotifier
    {
        private ObservableCollection<VPNProfile> _VPNProfileList = new ObservableCollection<VPNProfile>();
        private ProfileProperty _profileProperty = new ProfileProperty();

        private static VPNProfileContainer _vpnProfContnrInstance;
       
        public ObservableCollection<VPNProfile> VPNProfileList
        {
            get { return _VPNProfileList; }
            set { _VPNProfileList = value; OnPropertyChanged("VPNProfileList"); }
        }

        public ProfileProperty ProfileProperty
        {
            get { return _profileProperty; }
            set { _profileProperty = value; OnPropertyChanged("ProfileProperty"); }
        }

        /// <summary>
        /// The private constructor means instances come only from VPNProfContnrInstance.
        /// </summary>
        private VPNProfileContainer()
        {
        }
        
        public static VPNProfileContainer VPNProfContnrInstance
        {
            get
            {
                if (_vpnProfContnrInstance == null)
                {
                    _vpnProfContnrInstance = new VPNProfileContainer();
                }

                return _vpnProfContnrInstance;
            }
            set
            {
                _vpnProfContnrInstance = value;
            }
        }
       
    }
 
    /// <summary>
    /// Display copy of a profile property. Both constructors copy only Name and Description and
    /// leave cert unset.
    /// </summary>
    public class Property
    {
        public string Description { get; set; }
        public string Name { get; set; }
        public Certificate cert { get; set; }

        public Property(Property prop)
        {
            Name = prop.Name;
            Description = prop.Description;
        }

        public Property(PropertyManaged prop)
        {
            Name = prop.Name;
            Description = prop.Description;
        }
    }

}
