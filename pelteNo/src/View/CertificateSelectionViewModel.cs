using System.Collections.ObjectModel;
using pelteNo.Utility;
using VIAPluginBridge;

namespace pelteNo.View
{
    /// <summary>
    /// The certificates the engine offers for the connection; the choice, or a cancel, goes back
    /// through PassCertSelectionIndex (choice 0 with the certificate's index, 1 to cancel).
    /// </summary>
    class CertificateSelectionViewModel : BasePageViewModel
    {
        private ObservableCollection<Certificate> _certificates = new ObservableCollection<Certificate>();
        private int _selectedIndex = -1;

        public CertificateSelectionViewModel(IViewModelManager vmManager)
            : base(vmManager)
        {
            MngdComponent.Instance.CertificateListHandler = list =>
            {
                _certificates.Clear();
                list.ForEach(c => _certificates.Add(new Certificate(c)));
                SelectedIndex = -1;
            };
        }

        public ObservableCollection<Certificate> Certificates
        {
            get { return _certificates; }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; OnPropertyChanged("SelectedIndex"); }
        }

        public override string Name
        {
            get { return "Select Certificate"; }
        }

        public override string LeftBtnName
        {
            get { return "Cancel"; }
        }

        public override string RightBtnName
        {
            get { return "Select"; }
        }

        public override ViaPages PageID
        {
            get { return ViaPages.PageCertificateSelection; }
        }

        public override void OnRightCmd()
        {
            if (_selectedIndex < 0)
            {
                return;
            }
            MngdComponent.Instance.PassCertSelectionIndex(0, _certificates[_selectedIndex].index);
        }

        public override void OnLeftCmd()
        {
            MngdComponent.Instance.PassCertSelectionIndex(1, -1);
        }
    }
}
