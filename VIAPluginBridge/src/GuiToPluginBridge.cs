/*
 * Holds the managed data types the GUI exchanges with the VPN plugin, plus a bridge that forwards
 * GUI requests to native functions. PluginFactory creates one GuiToPluginBridge on first request
 * and returns it as IViaPlugin on every later call. The bridge's constructor allocates an
 * unmanaged PluginToGuiBridge, initializes it and registers it through
 * fnClass_ANStoreGuiInterface. The registration happens before any other member can be called.
 * Most IViaPlugin members then pass their arguments straight to one native fnClass_ function.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections.Generic;

namespace VIAPluginBridge
{
    #region Declaration for Managed (C#) structures
    /// <summary>
    /// Pairs a named value with a list of candidate entries and an index that picks one of them.
    /// </summary>
    public class ProfilePropertyManaged
    {
        private string m_sPropertyName;
        public string PropertyName
        {
            get { return m_sPropertyName; }
            set { m_sPropertyName = value; }
        }

        private string m_sPropertyValue;
        public string PropertyValue
        {
            get { return m_sPropertyValue; }
            set { m_sPropertyValue = value; }
        }

        private List<PropertyManaged> m_lstPropertyList;
        public List<PropertyManaged> PropList
        {
            get { return m_lstPropertyList; }
            set { m_lstPropertyList = value; }
        }

        /// <summary>
        /// The position of the selected entry within PropList; nothing checks that it stays inside
        /// the list.
        /// </summary>
        private int m_nSelectedProperty;
        public int SelectedProperty
        {
            get { return m_nSelectedProperty; }
            set { m_nSelectedProperty = value; }
        }
    };

    public class PropertyManaged
    {
        private string m_sName;
        public string Name
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        private string m_sDescription;
        public string Description
        {
            get { return m_sDescription; }
            set { m_sDescription = value; }
        }
    };

    public class VPNProfileManaged
    {
        private string m_sProfileName;
        public string ProfileName
        {
            get { return m_sProfileName; }
            set { m_sProfileName = value; }
        }

        private string m_sUserName;
        public string UserName
        {
            get { return m_sUserName; }
            set { m_sUserName = value; }
        }

        private string m_sProfileStore;
        public string ProfileStore
        {
            get { return m_sProfileStore; }
            set { m_sProfileStore = value; }
        }

        private string m_sDateTime;
        public string DateTime
        {
            get { return m_sDateTime; }
            set { m_sDateTime = value; }
        }

        private int m_nIKEPV;
        public int IKEPV
        {
            get { return m_nIKEPV; }
            set { m_nIKEPV = value; }
        }

        private string m_sAuthenticationType;
        public string AuthenticationType
        {
            get { return m_sAuthenticationType; }
            set { m_sAuthenticationType = value; }
        }

        private bool m_bIsFIPS;
        public bool FIPSMode
        {
            get { return m_bIsFIPS; }
            set { m_bIsFIPS = value; }
        }

        private List<ProfilePropertyManaged> m_lstProfileDtls;
        public List<ProfilePropertyManaged> ProfileDtls
        {
            get { return m_lstProfileDtls; }
            set { m_lstProfileDtls = value; }
        }
    };

    /// <summary>
    /// Location is typed as the base Enum, so a value of any enum type can be stored in it.
    /// </summary>
    public class CertificateManaged
    {
        public string Name;
        public Enum Location;
        public string Issuer;
        public string Expiration;
        public string Validity;
        public string SerialNumber;
        public int index;
        public bool bSelected;
    }

    public class AuthProfileManaged
    {
        public string name;
        public string description;
    }

    public class AuthProfileListManaged
    {
        public string selectionListName;
        public string connectingServerName;
        public List<AuthProfileManaged> authProfiles;
    }

    /// <summary>
    /// Each DBG_ member is a single distinct bit, so categories combine with bitwise OR: DBG_SSL |
    /// DBG_UI gives 0x02000002.
    /// </summary>
    public enum DEBUG_FLAGS
    {
        DBG_ISAKMP = 0x00000001,
        DBG_SSL = 0x00000002,
        DBG_PACKETREADER = 0x00000004,
        DBG_THREAD = 0x00000008,
        DBG_ROUTE = 0x00000010,
        DBG_BINDADAPTER = 0x00000020,
        DBG_IOCTL = 0x00000040,
        DBG_PNP = 0x00000080,
        DBG_IPC = 0x00000100,
        DBG_SEND = 0x00000200,
        DBG_RECEIVE = 0x00000400,
        DBG_PLUGIN = 0x00000800,
        DBG_SYSAPI = 0x00001000,
        DBG_CERTIFICATE = 0x00002000,
        DBG_INIT = 0x00004000,
        DBG_HTTP = 0x00008000,
        DBG_SHAREMEM = 0x00010000,
        DBG_WLAN = 0x00020000,
        DBG_WMI = 0x00040000,
        DBG_INSTALL = 0x00080000,
        DBG_PROFILE = 0x00100000,
        DBG_DIAG = 0x00200000,
        DBG_CBH = 0x00400000,
        DBG_STATUS = 0x00800000,
        DBG_DOT11_SUPP = 0x01000000,
        DBG_UI = 0x02000000,
        DBG_NM = 0x04000000,
        DBG_DOT11 = 0x08000000,
        DBG_OUTPROC_UTIL = 0x10000000,
        DBG_DPC = 0x20000000,
        DBG_FILTER = 0x40000000,
        /// <summary>
        /// 0x80000000 is larger than int.MaxValue, so it needs an unchecked cast, which makes it
        /// int.MinValue.
        /// </summary>
        DBG_OCSP = unchecked((int)0x80000000),
        /// <summary>
        /// The categories the GUI logs under, each one of the bits above; LL_ALL is every bit.
        /// </summary>
        ANUI_TRACE = DBG_UI,
        DBG_UI_DEBUG_FLAGS = DBG_UI,
        LOG_MGR_UI = DBG_UI,
        VIA_APP = DBG_UI,
        CLIENT = DBG_HTTP,
        APR_COMMON = DBG_PROFILE,
        GATEWAY_LIST_MGMT = DBG_PROFILE,
        LL_ALL = -1,
        /// <summary>
        /// These last three members are plain sizes and counts, not flag bits. MAX_NAME_LENGTH is
        /// 255, or 0xFF, which has the same bits as the lowest eight DBG_ flags, so they must not
        /// be mixed into flag masks.
        /// </summary>
        MAX_NAME_LENGTH = 256 - 1,
        MAX_LOG_LEVEL = 7,
        MAX_LOG_NAME = 20
    };

    /// <summary>
    /// The members are numbered implicitly, so CS_NO is 1.
    /// </summary>
    public enum CHANGE_STATUS
    {
        CS_YES = 0,
        CS_NO
    };

    public enum BALLOON_VISIBILITY_MANAGED
    {
        BV_SHOW_ALWAYS = 0,
        BV_SHOW_WHEN_MINIMIZED
    };

    /// <summary>
    /// OPP_CONNECTING is 0 and each later member counts up by one, ending at OPP_DETECTING_PROFILES
    /// = 5; inserting a member shifts every value after it.
    /// </summary>
    public enum APP_OPERATION_CODE
    {
        OPP_CONNECTING = 0,
        OPP_CONNECTED,
        OPP_DISCONNECTING,
        OPP_DISCONNECTED,
        OPP_NO_PROFILE,
        OPP_DETECTING_PROFILES
    };
    #endregion

    #region Main functional exchange interface (Managed Interface for GUI)
    public class PluginFactory
    {
        /// <summary>
        /// This field is filled on the first call to GetViaPlugInterface and kept after that, so
        /// the bridge constructor runs only once through this factory.
        /// </summary>
        private static IViaPlugin sm_pInstance;
        public static IViaPlugin GetViaPlugInterface()
        {
            if (null == sm_pInstance)
            {
                sm_pInstance = new GuiToPluginBridge();
            }
            return sm_pInstance;
        }
    };

    unsafe partial class GuiToPluginBridge : IViaPlugin, IDisposable
    {
        IResponseHandler m_pHandler;
        /// <summary>
        /// Points to memory on the unmanaged heap, which the garbage collector neither moves nor
        /// frees. The address stays valid for native code holding it.
        /// </summary>
        unsafe PluginToGuiBridge* m_pPlgToGuiBridge;
        public unsafe GuiToPluginBridge()
        {
            // The allocation is exactly sizeof(PluginToGuiBridge) bytes, and its contents are
            // undefined until InitPluginToGuiBridge fills them.
            PluginToGuiBridge* pBridge = (PluginToGuiBridge*)Marshal.AllocHGlobal(sizeof(PluginToGuiBridge));
            // If initialization throws, the block is freed and the same exception is rethrown. No
            // bridge is then created and nothing is registered.
            try
            {
                m_pPlgToGuiBridge = InitPluginToGuiBridge(pBridge);
            }
            catch
            {
                Marshal.FreeHGlobal((IntPtr)pBridge);
                throw;
            }
            // This runs only after initialization has succeeded, so native code never receives a
            // half-built bridge.
            fnClass_ANStoreGuiInterface((IPluginToGuiBridge*)m_pPlgToGuiBridge);
        }
        // IViaPlugin Members
        public void ClearVPNProfile()
        {
            fnClass_ANClearVPNProfiles();
        }

        public void RefreshVPNProfile(bool b_refreshprofilefromsystemtray)
        {
            fnClass_ANRefreshVPNProfile(b_refreshprofilefromsystemtray);
        }

        public void DisconnectVPN()
        {
            fnClass_ANPropSheetInterfaceDisconnect(10, 10);
        }

        public void VPNInitialize()
        {
            fnClass_ANPropSheetInterface(10, 10);
        }

        /// <summary>
        /// This calls close_log directly rather than an fnClass_ function.
        /// </summary>
        public void CloseLog()
        {
            close_log();
        }

        public void PassCertSelectionIndex(int choice, int index)
        {
            fnClass_PassCertSelectionIndex(choice, index);
        }

        /// <summary>
        /// ClearLog and ClearLogs both call fnClass_ClearLog, so either one has the same effect.
        /// </summary>
        public void ClearLog()
        {
            fnClass_ClearLog();
        }
        
        public void OnBannerAgree(bool bAgree)
        {
            fnClass_OnBannerAgree(bAgree);
        }

        /// <summary>
        /// Maps each state change to two native arguments, a diagnostic value and a log-off value,
        /// and makes one call for every input. For example, SSC_RESUME sends (18, 0), SSC_SUSPEND
        /// sends (4, 0) and SSC_LOG_OFF sends (0, 0x80000000). SSC_SHUT_DOWN and any unlisted value
        /// both send (0, 0).
        /// </summary>
        public void SystemStateChange(SYSTEM_STATE_CHANGE_MANAGED stateChange)
        {
            int bLogOffFlag = 0;
            UInt32 iDiagnosticFlag = 0;
            switch (stateChange)
            {
                case SYSTEM_STATE_CHANGE_MANAGED.SSC_LOG_OFF:
                    // int.MinValue has only the top bit set; the cast to uint below turns it into
                    // 0x80000000 without an overflow check.
                    bLogOffFlag = int.MinValue;
                    break;
                case SYSTEM_STATE_CHANGE_MANAGED.SSC_SHUT_DOWN:
                    iDiagnosticFlag = 0;
                    break;
                case SYSTEM_STATE_CHANGE_MANAGED.SSC_RESUME:
                    iDiagnosticFlag = 18;
                    break;
                case SYSTEM_STATE_CHANGE_MANAGED.SSC_SUSPEND:
                    iDiagnosticFlag = 4;
                    break;
                default:
                    break;
            }
            // The diagnostic value comes first and the log-off value second; swapping them would
            // change what native code receives.
            fnClass_ANSystemStateChange(iDiagnosticFlag, (uint)bLogOffFlag);
        }

        public void ApplicationAboutToExit()
        {
            fnClass_ExitAPP();
        }

        public void ProcessInternetErrResponse(int iResponse)
        {
            fnClass_ANPropSheetInterfaceIErrorDlg(iResponse);
        }

        public void ClearLogs()
        {
            fnClass_ClearLog();
        }

        public void SendLogs()
        {
            fnClass_SendLog();
        }

        /// <summary>
        /// A nonzero native result maps to true and zero maps to false.
        /// </summary>
        public bool VPNInterfacePreInit()
        {
            return (0 != fnClass_ANPropSheetInterfacePreInit());
        }

        /// <summary>
        /// Follows the usual dispose pattern: the virtual Dispose(bool) is the override point for
        /// subclasses, and SuppressFinalize tells the runtime not to run a finalizer for this
        /// object after an explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    };
    #endregion
}
