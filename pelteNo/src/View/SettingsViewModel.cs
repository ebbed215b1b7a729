/*
 * Backs the Settings page: it exposes the shared tab list and the selected tab, and manages a
 * profile-property popup that takes over the main window's left and right buttons while open.
 * Setting PopUpPage wires or clears those buttons on MainWindowViewModel. The popup handlers close
 * it by setting PopUpPage back to null. The Done button logs the click and calls PopPage on the
 * shared ViaAppState.
 */
using System.Windows.Input;
using pelteNo.Utility;
using System.Windows.Controls;
using VIAPluginBridge;

namespace pelteNo.View
{
    class SettingsViewModel : BasePageViewModel
    {
        private ISettingPage _selectedTab;
        private ISettingPopUp _popupPage;

        private ICommand _profilePropertySaveCmd;
        private ICommand _profilePropertyCancelCmd;

        private MainWindowViewModel _mainWndVM;
        private TabItemContainer _TabItems;

        public ISettingPage SelectedTab
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                _selectedTab = value;
                OnPropertyChanged("SelectedTab");
            }
        }

        public ISettingPopUp PopUpPage
        {
            get
            {
                return _popupPage;
            }
            set
            {
                // Clearing the popup resets all four main window entries to null together, so the
                // button name, both commands and the page title go at once; a non-null value sets
                // them before the popup is stored and announced.
                if (value == null)
                {
                    _mainWndVM.LeftButtonName = null;
                    _mainWndVM.ExecuteLeftCmd = null;
                    _mainWndVM.ExecuteRightCmd = null;
                    _mainWndVM.CurrentPageName = null;
                }
                else
                {
                    _mainWndVM.LeftButtonName = "Save";
                    _mainWndVM.ExecuteLeftCmd = (p) => OnProfilePropertyCancel();
                    _mainWndVM.ExecuteRightCmd = (p) => OnPropertyPropertySave();
                    _mainWndVM.CurrentPageName = "Profile Property";
                }
                _popupPage = value;
                OnPropertyChanged("PopUpPage");
            }
        }

        public ICommand ProfilePropertyCancelCmd
        {
            get
            {
                if (_profilePropertyCancelCmd == null)
                {
                    // Created on first read and reused afterwards, so bindings get the same
                    // command object each time.
                    _profilePropertyCancelCmd = new DelegateCommand(p => OnProfilePropertyCancel());
                }
                return _profilePropertyCancelCmd;
            }
            set
            {
                _profilePropertyCancelCmd = value;
            }
        }

        /// <summary>
        /// Calls OnSave on the open popup before clearing it; the order is required, because once
        /// PopUpPage is null there is no popup left to call.
        /// </summary>
        private void OnProfilePropertyCancel()
        {
            PopUpPage.OnSave();
            PopUpPage = null;
        }

        public ICommand ProfilePropertySaveCmd
        {
            get
            {
                if (_profilePropertySaveCmd == null)
                {
                    // Built lazily like the cancel command above and kept for later reads.
                    _profilePropertySaveCmd = new DelegateCommand(p => OnPropertyPropertySave());
                }
                return _profilePropertySaveCmd;
            }
            set
            {
                _profilePropertySaveCmd = value;
            }
        }
        private void OnPropertyPropertySave()
        {
            // Only closes the popup; clearing it also resets the main window buttons through the
            // PopUpPage setter.
            PopUpPage = null;
        }

        #region constructor and properties
        public SettingsViewModel(IViewModelManager vmManager)
            : base(vmManager)
        {
            _TabItems = TabItemContainer.Instance;
            // The first tab at construction time becomes selected: the Network tab if it was
            // already enabled in TabItemContainer, otherwise the Log tab.
            _selectedTab = TabItemContainer.Instance.TabViewModels[0];
        }
        public TabItemContainer TabItems
        {
            get
            {
                return _TabItems;
            }
            set
            {
                _TabItems = value;
            }
        }
        #endregion

        #region BasePageViewModel
        public override string Name
        {
            get
            {
                return "Settings";
            }
        }

        public override string RightBtnName
        {
            get
            {
                return "Done";
            }
        }

        public override ViaPages PageID
        {
            get
            {
                return ViaPages.PageSetting;
            }
        }

        public override void OnRightCmd()
        {
            Logger.DebugPrint(LOG_LEVEL.L_DEBUG, DEBUG_FLAGS.DBG_UI, "User clicked on Done button",
                "C:\\Code\\arubabuild\\agent_windows\\src\\anui\\pelteNo\\View\\Settings\\SettingsViewModel.cs", "OnRightCmd", 139);
            // Leaves Settings by asking the shared ViaAppState to pop the current page.
            ViaAppState.GetInstance.PopPage();
        }


        #endregion
    }
}
