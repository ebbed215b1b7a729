/*
 * Backs the page for editing one profile property, reading that property from the shared
 * VPNProfileContainer and going back to Settings on either button. Save copies the chosen value
 * onto the selected property and, for the Server property, also updates the controller URL while
 * the VPN is disconnected. Cancel returns without copying.
 */
using pelteNo.Utility;


namespace pelteNo.View
{
    class VPNProfilePropertyViewModel : BasePageViewModel
    {
        private int _selectedIndex;
        public ViaAppState AppState
        {
            get
            {
                return ViaAppState.GetInstance;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }
        public ProfileProperty ProfileProperty
        {
            get
            {
                return VPNProfileContainer.VPNProfContnrInstance.ProfileProperty;
            }
        }

        #region constructor and properties
        public VPNProfilePropertyViewModel(IViewModelManager vmManager)
            : base(vmManager)
        {
            // Starts at -1, the index WPF list controls use for no selection.
            this.SelectedIndex = -1;
        }
        #endregion

        #region BasePageViewModel
        public override string Name
        {
            get
            {
                // The page title follows whichever property the shared container currently holds.
                return this.ProfileProperty.PropertyName;
            }
        }

        public override string LeftBtnName
        {
            get
            {
                return "Cancel";
            }
        }

        public override string RightBtnName
        {
            get
            {
                return "Save";
            }
        }

        public override ViaPages PageID
        {
            get
            {
                return ViaPages.PageProfileProperty;
            }
        }

        public override void OnRightCmd()
        {
            // The chosen value is copied back to the selected property before any check, so it is
            // saved whatever the property's name or the VPN state.
            this.ProfileProperty.SelectedProfileProperty.SelectedProperty = this.ProfileProperty.SelectedProperty;

            // The URL changes only while disconnected, so a connected session keeps its controller
            // URL; the saved selection above is copied in either case.
            if ((this.ProfileProperty.SelectedProfileProperty.PropertyName == "Server")
                && (ViaAppState.GetInstance.VpnState == APPLICATION_STATE.AS_DISCONNECTED))
            {
                ViaAppState.GetInstance.ProfileControllerUrl =
                    this.ProfileProperty.SelectedProfileProperty.PropertyValue;
            }
            ViaAppState.GetInstance.ShowPage(ViaPages.PageSetting, false);
        }

        public override void OnLeftCmd()
        {
            ViaAppState.GetInstance.ShowPage(ViaPages.PageSetting, false);
        }
        #endregion
    }
}
