using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using pelteNo.Utility;
using VIAPluginBridge;

namespace pelteNo.View
{
    /// <summary>
    /// One property of a VPN profile: its value, the values it can take (PropList, or CertList for
    /// the "Certificate" property) and which of them is selected. The shared instance of
    /// VPNProfileContainer is filled in place, so its members raise change notifications.
    /// </summary>
    public class ProfileProperty : PropertyChangeNotifier
    {
        private string _propertyName;
        private string _propertyValue;
        private int _selectedProperty;
        private ObservableCollection<Property> _propList;
        private ObservableCollection<Certificate> _certList;

        public string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value; OnPropertyChanged("PropertyName"); }
        }

        public string PropertyValue
        {
            get { return _propertyValue; }
            set { _propertyValue = value; OnPropertyChanged("PropertyValue"); }
        }

        public int SelectedProperty
        {
            get { return _selectedProperty; }
            set { _selectedProperty = value; OnPropertyChanged("SelectedProperty"); }
        }

        public ObservableCollection<Property> PropList
        {
            get { return _propList; }
            set { _propList = value; OnPropertyChanged("PropList"); }
        }

        public ObservableCollection<Certificate> CertList
        {
            get { return _certList; }
            set { _certList = value; OnPropertyChanged("CertList"); }
        }

        /// <summary>
        /// The profile's own property that an edit in the shared instance is saved to.
        /// </summary>
        public ProfileProperty SelectedProfileProperty { get; set; }

        public ProfileProperty()
        {
        }

        public ProfileProperty(ProfilePropertyManaged property, IEnumerable<CertificateManaged> certificates)
        {
            PropertyName = property.PropertyName;
            PropertyValue = property.PropertyValue;
            SelectedProperty = property.SelectedProperty;
            PropList = new ObservableCollection<Property>(property.PropList.Select(p => new Property(p)));
            if (PropertyName == "Certificate")
            {
                CertList = new ObservableCollection<Certificate>(certificates.Select(c => new Certificate(c)));
            }
        }
    }

    /// <summary>
    /// A VPN profile the engine holds, as the VPN Profile tab shows it.
    /// </summary>
    public class VPNProfile
    {
        public string ProfileName { get; set; }
        public string UserName { get; set; }
        public string DateTime { get; set; }
        public string AuthenticationType { get; set; }
        public ObservableCollection<ProfileProperty> ProfileDtls { get; set; }

        public VPNProfile(VPNProfileManaged profile, IEnumerable<CertificateManaged> certificates)
        {
            ProfileName = profile.ProfileName;
            UserName = profile.UserName;
            DateTime = profile.DateTime;
            AuthenticationType = profile.AuthenticationType;
            ProfileDtls = new ObservableCollection<ProfileProperty>(profile.ProfileDtls.Select(p => new ProfileProperty(p, certificates)));
        }
    }
}
