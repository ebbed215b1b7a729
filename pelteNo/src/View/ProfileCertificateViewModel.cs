/*
 * Backs the certificate settings page, working on the profile property held in the shared
 * VPNProfileContainer instance rather than a private copy. A command opens certificate details in
 * a native dialog owned by the calling window. The Save and Cancel buttons route through
 * OnRightCmd and OnLeftCmd, which return to the settings page, while OnSave and OnCancel release
 * the shared profile property. The file also defines a message base class carrying an ID and a
 * message for editing a controller entry.
 */
using pelteNo.Utility;
using System;
using System.Windows.Input;
using System.Windows.Interop;
using VIAPluginBridge;

namespace pelteNo.View
{
    internal class ProfileCertificateViewModel : BasePageViewModel
    {
        /// <summary>
        /// Starts at 0 here, but the constructor replaces it with -1.
        /// </summary>
        private int _selectedIndex = 0;
        private ICommand _certificateInfoCmd;

        #region public properties

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Read from the container on every access, so it turns null once OnSave or OnCancel clears
        /// the container.
        /// </summary>
        public ProfileProperty ProfileProperty
        {
            get { return VPNProfileContainer.VPNProfContnrInstance.ProfileProperty; }
        }

        public ICommand CertificateInfoCmd
        {
            get
            {
                // Created lazily on first read; the setter can replace it.
                if (_certificateInfoCmd == null)
                    _certificateInfoCmd = new DelegateCommand(a =>
                    {
                        OnCertificateInfoCmd(a);
                    });
                return _certificateInfoCmd;
            }
            set
            {
                _certificateInfoCmd = value;
            }
        }
        #endregion

        #region Private Methods

        private void OnCertificateInfoCmd(object parameter)
        {
            try
            {
                // Expects an object array holding the window at index 0 and a Certificate at index
                // 1; a wrong shape or type throws and is only logged below.
                object[] data = (object[])parameter;
                var window = (System.Windows.Window)data[0];
                var certificate = (Certificate)data[1];
                Logger.DebugPrint(LOG_LEVEL.TRACE, DEBUG_FLAGS.LOG_MGR_UI, "On certicate info click");

                // WindowInteropHelper supplies the native handle of the window, so the dialog gets
                // an owner.
                var helper = new WindowInteropHelper(window);
                VIACertificate.Instance.ShowCertificateInfo(certificate.Location, helper.Handle, certificate.Issuer, certificate.SerialNumber);
            }
            catch (Exception ex)
            {
                Logger.DebugPrint(LOG_LEVEL.ERROR, DEBUG_FLAGS.LOG_MGR_UI, string.Format("Exception caught, error - {0}", ex.Message));
            }
        }
        #endregion

        #region Constructor

        public ProfileCertificateViewModel(IViewModelManager vmManager)
            : base(vmManager)
        {
            // Assigned through the property, so a change notification is raised.
            SelectedIndex = -1;
        }

        public void OnSave()
        {
            // Must run before the container is cleared, because ProfileProperty reads the
            // container each time.
            this.ProfileProperty.SelectedProperty = SelectedIndex;
            VPNProfileContainer.VPNProfContnrInstance.ProfileProperty = null;    
        }

        public void OnCancel()
        {
            VPNProfileContainer.VPNProfContnrInstance.ProfileProperty = null;
        }

        #endregion
        #region BasePageViewModel abstract method
        public override string Name
        {
            get { return "Profile Certificate Page"; }
        }
        public override string LeftBtnName
        {
            get { return "Cancel"; }
        }

        public override string RightBtnName
        {
            get { return "Save"; }
        }

        public override ViaPages PageID
        {
            get { return ViaPages.PageProfileCertificate; }
        }
        /// <summary>
        /// Copies the current selection into the selected profile property before returning to
        /// settings.
        /// </summary>
        public override void OnRightCmd()
        {
            this.ProfileProperty.SelectedProfileProperty.SelectedProperty = this.ProfileProperty.SelectedProperty;
            ViaAppState.GetInstance.ShowPage(ViaPages.PageSetting, false);
        }
        public override void OnLeftCmd()
        {
            ViaAppState.GetInstance.ShowPage(ViaPages.PageSetting, false); 
        }
        #endregion
        public string PageName
        {
            get
            {
                return "Certificate";
            }
        }
    }

    #region Message
    public class ViewModelMessage
    {
        #region Properties

        public VMMessageIds MessageID { get; set; }
        /// <summary>
        /// The protected setter means only derived classes can set the text.
        /// </summary>
        public string Message { get; protected set; }

        #endregion

        #region Constructors

        public ViewModelMessage()
        {

        }

        #endregion
    }
    
    #endregion
    
    #region Edit Controller Message
    internal class MsgEditControllerEntry : ViewModelMessage
    {
        public int SelectedIndex { get; set; }
        public string ControllerName { get; set; }
        public string ControllerUrl { get; set; }
        public MsgEditControllerEntry()
        {
            // Fixes the ID, so receivers can tell this message apart by MessageID.
            MessageID = VMMessageIds.MI_EDITCONTROLLER;
        }
    }
    #endregion
}
