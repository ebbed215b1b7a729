using System.Security;
using pelteNo.View;

namespace pelteNo.Utility
{
    /// <summary>
    /// The pages the main window shows, one view model each.
    /// </summary>
    public enum ViaPages
    {
        PageInit,
        PageVPNStatus,
        PageUserProfile,
        PageSetting,
        PageProfileProperty,
        PageProfileCertificate,
        PageProfileSelection,
        PageCertificateSelection,
        PageBanner,
        PageMultiController,
        PageControllerAddEdit,
        PageXAuth,
        PageSAML
    }

    /// <summary>
    /// PLUGIN_BLOCKED_TEMPORARILY: the plugin waits on the user's input.
    /// </summary>
    public enum ViaPluginState
    {
        PLUGIN_RUNNING = 0,
        PLUGIN_BLOCKED_TEMPORARILY = 1
    }

    public enum WINDOW_STATE_CHANGE
    {
        WSC_NO_CHANGE,
        WSC_SHOW,
        WSC_HIDE
    }

    /// <summary>
    /// The user's answer to an XAuth (or SAML) request.
    /// </summary>
    public enum XAuthReaction
    {
        XAuth_Respond = 0,
        XAuth_Cancel = 1
    }

    public interface IPageViewModel
    {
        ViaPages PageID { get; }
        string Name { get; }
        string LeftBtnName { get; }
        string RightBtnName { get; }
        bool IsPagePushed { get; set; }
        void OnLeftCmd();
        void OnRightCmd();
        void ReceiveMessage(ViewModelMessage message);
    }

    /// <summary>
    /// Finds the page view models and passes messages between them (the main window's view model).
    /// </summary>
    public interface IViewModelManager
    {
        IPageViewModel GetPage(ViaPages pageId);
        void SendMessage(ViaPages pageId, ViewModelMessage message);
    }

    /// <summary>
    /// A tab of the settings page.
    /// </summary>
    public interface ISettingPage
    {
        string Name { get; }
        string Logo { get; }
        string AccessibleName { get; }
    }

    public interface ISettingPopUp
    {
        void OnSave();
    }

    /// <summary>
    /// A password box handed to a command as its parameter.
    /// </summary>
    public interface IGetPassword
    {
        SecureString Password { get; }
        void ClearContents();
    }
}
