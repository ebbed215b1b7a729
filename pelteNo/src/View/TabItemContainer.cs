/*
 * Keeps one shared, ordered collection of settings tabs. The Log and About tabs are listed from
 * construction. The Network and Profile tabs are created up front but enter the collection only
 * when their enable flags are set to true, and leave it when set to false. Because the list is an
 * ObservableCollection, bound views are notified of each insertion and removal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace pelteNo.View
{
    class TabItemContainer
    {
        #region local variable

        private ObservableCollection<Utility.ISettingPage> _tabViewModels;
        private static TabItemContainer _instance;

        private Utility.ISettingPage _logView;
        private Utility.ISettingPage _aboutView;

        private Utility.ISettingPage _profileView;
        private Utility.ISettingPage _networkView;

        private bool _enableNetworkView;
        private bool _enableProfileView;
        #endregion

        #region proerties
        public bool EnableNetworkView
        {
            get
            {
                return _enableNetworkView;
            }
            set
            {
                _enableNetworkView = value;
                if (value == true)
                {
                    // Position depends on call order: enabling Network and then Profile gives
                    // Network, Profile, Log, About, while enabling Profile first gives Network,
                    // Log, Profile, About.
                    TabViewModels.Insert(0, _networkView);
                }
                else
                {
                    // Removing a tab that is not in the collection does nothing, so false can be
                    // set whether or not the tab is present.
                    TabViewModels.Remove(_networkView);
                }
            }
        }

        public bool EnableProfileView
        {
            get
            {
                return _enableProfileView;
            }
            set
            {
                _enableProfileView = value;
                if (value == true)
                {
                    TabViewModels.Insert(1, _profileView);
                }
                else
                {
                    TabViewModels.Remove(_profileView);
                }
            }
        }

        public ObservableCollection<Utility.ISettingPage> TabViewModels
        {
            get
            {
                return _tabViewModels;
            }
            set
            {
                _tabViewModels = value;
            }
        }
        #endregion
        #region Singleton Object
        /// <summary>
        /// All four tab view models are built here even though two start hidden, so enabling a tab
        /// later reuses the same object and its state.
        /// </summary>
        private TabItemContainer()
        {
            this._tabViewModels = new ObservableCollection<Utility.ISettingPage>();
            this._logView = new LogViewModel();
            this._aboutView = new AboutViewModel();
            this._profileView = new VPNProfileViewModel();
            this._networkView = new NetworkViewModel();

            this._tabViewModels.Add(_logView);
            this._tabViewModels.Add(_aboutView);
        }

        public static TabItemContainer Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TabItemContainer();
                }
                return _instance;
            }
        }
        #endregion
    }
}
