/*
 * Code-behind for the controller list page, keeping button enablement and navigation in step with
 * the VPN state. When the page loads, its VPNState dependency property is bound to
 * VPNState.VpnState on the DataContext, so every state change runs a callback that re-queries the
 * view model's commands. A new selection in the list triggers the same re-query. The cancel and OK
 * handlers each leave the page under their own guards, either by popping back to the page that
 * pushed it or by showing the status page.
 */
using pelteNo.Utility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace pelteNo.View
{
    /// <summary>
    /// Interaction logic for MultiControllerPage.xaml
    /// </summary>
    public partial class MultiControllerPage : UserControl
    {
        /// <summary>
        /// VPNState gets its value through the binding made in UserControl_Loaded; the property is
        /// there so that state changes reach OnVPNStateChanged.
        /// </summary>
        public static readonly DependencyProperty VPNStateProperty =
           DependencyProperty.Register("VPNState", typeof(APPLICATION_STATE),
           typeof(MultiControllerPage), 
           new UIPropertyMetadata(new PropertyChangedCallback(OnVPNStateChanged)));

        /// <summary>
        /// Runs on every change of VPNState, whether it comes through the binding or a direct set.
        /// </summary>
        private static void OnVPNStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiControllerPage page = d as MultiControllerPage;

            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_ERROR, VIAPluginBridge.DEBUG_FLAGS.DBG_UI, String.Format("App State Changed, going to update the button state - {0}", e.NewValue));
            page.ChangeButtonState();
        }

        public APPLICATION_STATE VPNState
        {
            get { return (APPLICATION_STATE)GetValue(VPNStateProperty); }
            set { SetValue(VPNStateProperty, value); }
        }

        /// <summary>
        /// DelegateCommand does not requery CanExecute by itself, so a VPN state change or a new
        /// selection has to raise it explicitly for the OK, edit, delete and existing-session buttons
        /// to enable or disable.
        /// </summary>
        void ChangeButtonState()
        {
            // When the DataContext is not this view model, the method raises nothing.
            MultiControllerViewModel vm = DataContext as MultiControllerViewModel;
            if (null != vm)
            {
                (vm.CmdOK as DelegateCommand).RaiseCanExecuteChanged();
                (vm.CmdEditControllerEntry as DelegateCommand).RaiseCanExecuteChanged();
                (vm.CmdDeleteControllerEntry as DelegateCommand).RaiseCanExecuteChanged();
                (vm.CmdDisconnectExistingVPNSession as DelegateCommand).RaiseCanExecuteChanged();
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_ERROR, VIAPluginBridge.DEBUG_FLAGS.DBG_UI, "Raised the Ok Command CanExecureChanged event", "", "MultiControllerPage::ChangeButtonState");
            }
        }
        public MultiControllerPage()
        {
            InitializeComponent();
        }
        
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_INFO, VIAPluginBridge.DEBUG_FLAGS.DBG_UI, "User clicked the Cancel Button");
            // A second click, arriving after another page has already replaced this one, returns
            // here and does not navigate again.
            if (ViaAppState.GetInstance.CurrentVisiblePage.PageID != ViaPages.PageMultiController)
            {
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_WARN, VIAPluginBridge.DEBUG_FLAGS.DBG_UI, "User might have clicked the Cancel Button twice");
                return;
            }

            // The page stays open while a profile download request is pending.
            if (UserProfile.GetInstance.IsDownloadRequestInProgress)
            {
                return;
            }
            // A pushed page is popped so the previous page returns; otherwise the status page is
            // shown directly.
            if (((IPageViewModel)this.DataContext).IsPagePushed)
            { 
                ViaAppState.GetInstance.PopPage();
            }
            else
            {
                ViaAppState.GetInstance.ShowPage(ViaPages.PageVPNStatus, true);
            }
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // On a trusted network, while a session is up or changing, OK downloads no other
            // gateway's profile, so it leaves the page.
            if (((ViaAppState.GetInstance.VpnState == APPLICATION_STATE.AS_CONNECTED) ||
                (ViaAppState.GetInstance.VpnState == APPLICATION_STATE.AS_CONNECTING) ||
                (ViaAppState.GetInstance.VpnState == APPLICATION_STATE.AS_DISCONNECTING)) &&
                (ViaAppState.GetInstance.NetworkType == VIAPluginBridge.NETWORK_TRUSTINESS.NT_TRUSTED))
            {
                // Makes the same pop-or-show choice as cancel, but passes false to ShowPage.
                if (((IPageViewModel)this.DataContext).IsPagePushed)
                {
                    ViaAppState.GetInstance.PopPage();
                }
                else
                {
                    ViaAppState.GetInstance.ShowPage(ViaPages.PageVPNStatus, false);
                }           
            }
        }
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Whether the add/edit page opens in add or edit mode depends on the message the view
            // model sends to that page.
            ViaAppState.GetInstance.PushPage(ViaPages.PageControllerAddEdit);
        }
        
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            ViaAppState.GetInstance.PushPage(ViaPages.PageControllerAddEdit);
        }
       
        private void ControllerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK, edit and delete enablement depends on the highlighted row, so their CanExecute
            // has to be re-queried.
            ChangeButtonState();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The path resolves against the DataContext: the view model's VPNState returns the
            // app-state singleton, and that object's VpnState feeds this property.
            this.SetBinding(VPNStateProperty, new Binding("VPNState.VpnState"));
        }
    }
}
