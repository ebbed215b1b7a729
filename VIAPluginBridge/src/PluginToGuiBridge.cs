/*
 * Connects the GUI to the native VIAPlugin library in both directions. Outgoing calls go through
 * Cdecl P/Invoke imports that the public methods forward to. Incoming events come through a
 * sequential table of function pointers that InitPluginToGuiBridge builds from delegates. The
 * plugin calls these with wide strings and pointers to native arrays of structs. The On… callbacks
 * copy those arrays into managed lists, and every incoming event passes through Handler, which
 * forwards it to the IResponseHandler stored by SetResponseHandler or drops it when none is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace VIAPluginBridge
{
    #region Declaration for Native structures
    // Strings cross the native boundary as UTF-16 (wide) strings, owned by the plugin for the
    // length of the call; the bridge copies them into managed strings before it returns.
    [StructLayout(LayoutKind.Sequential)]
    struct PropertyNative
    {
        /// <summary>
        /// Either pointer may be zero; Text turns a zero pointer into a null string.
        /// </summary>
        public IntPtr szName;
        public IntPtr szDescription;
    };

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct ProfilePropertyNative
    {
        public IntPtr szPropertyName;
        public IntPtr szPropertyValue;
        /// <summary>
        /// ToPropertyList reads exactly this many entries from pPropList; with zero or a negative
        /// count the pointer is never read.
        /// </summary>
        public int nPropCount;
        public PropertyNative* pPropList;
        /// <summary>
        /// Copied unchanged into SelectedProperty; the bridge does not check it against nPropCount.
        /// </summary>
        public int nSelectedProperty;
    };

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct VPNProfileNative
    {
        public IntPtr szProfileName;
        public IntPtr szUserName;
        public IntPtr szProfileStore;
        public IntPtr szDateTime;
        public int nIKEPV;
        public IntPtr szAuthenticationType;
        /// <summary>
        /// A 4-byte flag: any nonzero value becomes FIPSMode = true.
        /// </summary>
        public int bIsFIPS;
        public int nDtlsCount;
        /// <summary>
        /// Points at nDtlsCount entries, each with its own nested property list.
        /// </summary>
        public ProfilePropertyNative* pProfileDtls;
    };

    [StructLayout(LayoutKind.Sequential)]
    struct CertificateNative
    {
        public IntPtr szName;
        /// <summary>
        /// Cast straight into X509 StoreLocation, so 1 becomes CurrentUser, 2 becomes LocalMachine,
        /// and any other number passes through as an unnamed value.
        /// </summary>
        public int nLocation;
        public IntPtr szIssuer;
        public IntPtr szExpiration;
        public IntPtr szValidity;
        public IntPtr szSerialNumber;
        public int nIndex;
        /// <summary>
        /// Nonzero means selected; it is turned into a bool when copied.
        /// </summary>
        public int bSelected;
    };

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct AuthProfileListNative
    {
        public IntPtr szSelectionListName;
        public IntPtr szConnectingServerName;
        public int nCount;
        /// <summary>
        /// Holds nCount entries; OnAuthProfileList reads them with the same routine as profile
        /// property lists.
        /// </summary>
        public PropertyNative* pAuthProfiles;
    };

    [StructLayout(LayoutKind.Sequential)]
    struct NetworkInfoNative
    {
        public IntPtr szNetworkId;
        public IntPtr szConnectionType;
        public int iConnectionSpeed;
        public IntPtr szLocalIp;
        public IntPtr szRemoteIp;
    };

    /// <summary>
    /// The table of callbacks the plugin calls into, one function pointer per engine event, in
    /// this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct IPluginToGuiBridge
    {
        /// <summary>
        /// Each field's position is the slot the native side reads, so reordering, inserting or
        /// removing a field sends events to the wrong callback.
        /// </summary>
        public IntPtr pfnInitStateResponse;
        public IntPtr pfnProfileOperationStatus;
        public IntPtr pfnVPNStatus;
        public IntPtr pfnNetworkInformation;
        public IntPtr pfnVirtualIP;
        public IntPtr pfnPacketsExchanged;
        public IntPtr pfnLastLogonTime;
        public IntPtr pfnPinRequest;
        public IntPtr pfnInternetError;
        public IntPtr pfnXAuthRequest;
        public IntPtr pfnSAMLRequest;
        public IntPtr pfnVPNProfiles;
        public IntPtr pfnCertificateList;
        public IntPtr pfnAuthProfileList;
        public IntPtr pfnBanner;
        public IntPtr pfnPluginState;
    };

    /// <summary>
    /// The block handed to the plugin: the callback table comes first, so a pointer to this block
    /// is also a pointer to the table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct PluginToGuiBridge
    {
        /// <summary>
        /// Any field added to this struct must come after Callbacks, so that the table stays at
        /// offset zero.
        /// </summary>
        public IPluginToGuiBridge Callbacks;
    };
    #endregion

    unsafe partial class GuiToPluginBridge
    {
        #region Native imports
        /// <summary>
        /// Every import below binds to this one library name, resolved at the first call.
        /// </summary>
        const string PluginLibrary = "VIAPlugin";

        /// <summary>
        /// Takes a table pointer; a PluginToGuiBridge pointer qualifies because its table sits at
        /// offset zero.
        /// </summary>
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_ANStoreGuiInterface(IPluginToGuiBridge* pGuiInterface);
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern int fnClass_ANPropSheetInterfacePreInit();
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_ANPropSheetInterface(int a, int b);
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_ANPropSheetInterfaceDisconnect(int a, int b);
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_ANPropSheetInterfaceIErrorDlg(int iResponse);
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_ANClearVPNProfiles();
        /// <summary>
        /// Without a MarshalAs attribute, a P/Invoke bool is passed as a 4-byte Win32 BOOL, so the
        /// native side must expect that size.
        /// </summary>
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_ANRefreshVPNProfile(bool bFromSystemTray);
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_ANSystemStateChange(UInt32 iDiagnosticFlag, UInt32 bLogOffFlag);
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_PassCertSelectionIndex(int choice, int index);
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_OnBannerAgree(bool bAgree);
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_ExitAPP();
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_ClearLog();
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_SendLog();
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void close_log();
        /// <summary>
        /// With CharSet.Unicode, each string goes out as a UTF-16 pointer that is valid only during
        /// the call, and a null string goes out as a null pointer.
        /// </summary>
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void fnClass_DebugPrint(UInt32 level, UInt32 category, string file, string function, int line, string message);
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void fnClass_DownloadProfile(string url, string userName, string password, string profile,
                                                   int authType, string encodeType, string certFilteringCriteria, int certAuthPort);
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_CancelDownloadProfile();
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl)]
        static extern void fnClass_ConnectVPN();
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void fnClass_SendXAuthDetails(int reaction, string userName, string password);
        [DllImport(PluginLibrary, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void fnClass_OnUserPin(int code, string pin);
        #endregion

        #region Callback signatures
        /// <summary>
        /// These delegate types must match the native callback signatures exactly, Cdecl included.
        /// Their string parameters are read as wide strings when the plugin calls.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        delegate void TextCallback(string text);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        delegate void StatusCallback(int operation, int status, string message);
        /// <summary>
        /// The struct is read through the pointer while the call lasts; nothing keeps the pointer
        /// afterwards.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void NetworkCallback(NetworkInfoNative* pInfo, int trust, int tunnel, int security);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void PacketsCallback(UInt32 sent, UInt32 received);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SignalCallback();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        delegate void SAMLCallback(string url, string urlResult, string controller, string postData);
        /// <summary>
        /// Count comes first and the array pointer second; a count of zero makes an empty list
        /// without reading the pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void VPNProfilesCallback(int count, VPNProfileNative* pProfiles);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void CertificatesCallback(int count, CertificateNative* pCertificates);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void AuthProfilesCallback(AuthProfileListNative* pList);
        /// <summary>
        /// The int is passed on to PluginState as it is, with no enum cast.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void StateCallback(int state);

        /// <summary>
        /// The delegates behind the function pointers of the table. The plugin may call them at any
        /// time, so they are kept here for the bridge's life and never collected.
        /// </summary>
        List<Delegate> m_lstCallbacks = new List<Delegate>();

        /// <summary>
        /// GetFunctionPointerForDelegate does not keep the delegate alive, so the list holds it.
        /// Without the list, the garbage collector could free the delegate while the plugin still
        /// calls its pointer. Each call adds one entry; a second InitPluginToGuiBridge would add
        /// all sixteen again and keep the old ones alive too.
        /// </summary>
        IntPtr Keep(Delegate callback)
        {
            m_lstCallbacks.Add(callback);
            return Marshal.GetFunctionPointerForDelegate(callback);
        }
        #endregion

        /// <summary>
        /// Fills the callback table in the block the constructor allocated and returns the block.
        /// </summary>
        PluginToGuiBridge* InitPluginToGuiBridge(PluginToGuiBridge* pBridge)
        {
            // Writes go straight into the caller's block. That block must stay at a fixed address
            // for as long as the plugin may read these pointers.
            IPluginToGuiBridge* pTable = &pBridge->Callbacks;
            pTable->pfnInitStateResponse = Keep(new TextCallback(text => Handler(h => h.InitStateResponse(text))));
            // ProfileOperationStatus and VPNStatus share one StatusCallback signature and differ
            // only in their casts; for example, op 3 and status 1 become DOWNLOAD (alias
            // OP_DOWNLOAD_PROFILE_COMPLETE) and STATUS_ERROR.
            pTable->pfnProfileOperationStatus = Keep(new StatusCallback((op, status, msg) =>
                Handler(h => h.ProfileOperationStatus((PROFILE_OPERATION_TYPE)op, (STATUS_CODE)status, msg))));
            pTable->pfnVPNStatus = Keep(new StatusCallback((op, status, msg) =>
                Handler(h => h.VPNStatus((APP_OPERATION_CODE)op, (STATUS_CODE)status, msg))));
            // Events that carry native structs use named methods, because their data has to be
            // copied out of native memory before it is raised.
            pTable->pfnNetworkInformation = Keep(new NetworkCallback(OnNetworkInformation));
            pTable->pfnVirtualIP = Keep(new TextCallback(ip => Handler(h => h.VirtualIP(ip))));
            pTable->pfnPacketsExchanged = Keep(new PacketsCallback((sent, received) => Handler(h => h.PacketsExchanged(sent, received))));
            pTable->pfnLastLogonTime = Keep(new TextCallback(time => Handler(h => h.LastLogonTime(time))));
            pTable->pfnPinRequest = Keep(new TextCallback(msg => Handler(h => h.PinRequest(msg))));
            // InternetError and XAuthRequest carry no data, so both use the parameterless
            // SignalCallback.
            pTable->pfnInternetError = Keep(new SignalCallback(() => Handler(h => h.InternetError())));
            pTable->pfnXAuthRequest = Keep(new SignalCallback(() => Handler(h => h.XAuthRequest())));
            pTable->pfnSAMLRequest = Keep(new SAMLCallback((url, urlResult, controller, data) =>
                Handler(h => h.SAMLRequest(url, urlResult, controller, data))));
            pTable->pfnVPNProfiles = Keep(new VPNProfilesCallback(OnVPNProfiles));
            pTable->pfnCertificateList = Keep(new CertificatesCallback(OnCertificateList));
            pTable->pfnAuthProfileList = Keep(new AuthProfilesCallback(OnAuthProfileList));
            pTable->pfnBanner = Keep(new TextCallback(text => Handler(h => h.Banner(text))));
            pTable->pfnPluginState = Keep(new StateCallback(state => Handler(h => h.PluginState(state))));
            // Returns the same pointer it was given, so the call can be chained into the store
            // call.
            return pBridge;
        }

        #region Callbacks turning native data into managed classes
        /// <summary>
        /// Events that come before a handler is handed in are dropped.
        /// </summary>
        void Handler(Action<IResponseHandler> raise)
        {
            // Reading the field once means a SetResponseHandler(null) on another thread, between
            // the check and the call, cannot cause a null dereference.
            IResponseHandler handler = m_pHandler;
            if (handler != null)
            {
                raise(handler);
            }
        }

        /// <summary>
        /// Reads UTF-16 characters up to the terminating null and copies them into a managed
        /// string; a zero pointer gives null.
        /// </summary>
        static string Text(IntPtr szText)
        {
            return Marshal.PtrToStringUni(szText);
        }

        void OnNetworkInformation(NetworkInfoNative* pInfo, int trust, int tunnel, int security)
        {
            // All strings are copied out while pInfo is still valid, before any handler runs.
            NetworkInfo info = new NetworkInfo
            {
                szNetworkId = Text(pInfo->szNetworkId),
                szConnectionType = Text(pInfo->szConnectionType),
                iConnectionSpeed = pInfo->iConnectionSpeed,
                szLocalIp = Text(pInfo->szLocalIp),
                szRemoteIp = Text(pInfo->szRemoteIp)
            };
            Handler(h => h.NetworkInformation(info, (NETWORK_TRUSTINESS)trust, (NET_TUNNEL_TYPE)tunnel, (SECURITY_TYPE)security));
        }

        /// <summary>
        /// Builds one PropertyManaged per native entry. For example, count 2 reads pList[0] and
        /// pList[1], each step moving by the size of PropertyNative, which is two pointers.
        /// </summary>
        static List<PropertyManaged> ToPropertyList(int count, PropertyNative* pList)
        {
            List<PropertyManaged> list = new List<PropertyManaged>();
            for (int i = 0; i < count; i++)
            {
                list.Add(new PropertyManaged { Name = Text(pList[i].szName), Description = Text(pList[i].szDescription) });
            }
            return list;
        }

        /// <summary>
        /// Copies the profile array, then each profile's detail array, then each detail's property
        /// list. For example, two profiles with 3 and 0 details give two VPNProfileManaged objects,
        /// the second with an empty ProfileDtls.
        /// </summary>
        void OnVPNProfiles(int count, VPNProfileNative* pProfiles)
        {
            List<VPNProfileManaged> profiles = new List<VPNProfileManaged>();
            for (int i = 0; i < count; i++)
            {
                VPNProfileNative* p = &pProfiles[i];
                List<ProfilePropertyManaged> details = new List<ProfilePropertyManaged>();
                // The bound is the detail count of each profile, so a profile with nDtlsCount zero
                // never reads pProfileDtls.
                for (int j = 0; j < p->nDtlsCount; j++)
                {
                    ProfilePropertyNative* d = &p->pProfileDtls[j];
                    details.Add(new ProfilePropertyManaged
                    {
                        PropertyName = Text(d->szPropertyName),
                        PropertyValue = Text(d->szPropertyValue),
                        PropList = ToPropertyList(d->nPropCount, d->pPropList),
                        SelectedProperty = d->nSelectedProperty
                    });
                }
                profiles.Add(new VPNProfileManaged
                {
                    ProfileName = Text(p->szProfileName),
                    UserName = Text(p->szUserName),
                    ProfileStore = Text(p->szProfileStore),
                    DateTime = Text(p->szDateTime),
                    IKEPV = p->nIKEPV,
                    AuthenticationType = Text(p->szAuthenticationType),
                    FIPSMode = p->bIsFIPS != 0,
                    ProfileDtls = details
                });
            }
            // The handler is raised only after the whole tree has been copied, so it never sees
            // native memory.
            Handler(h => h.VPNProfiles(profiles));
        }

        /// <summary>
        /// Copies one CertificateManaged per entry. nIndex is kept as index, presumably so that
        /// PassCertSelectionIndex can refer back to the same entry; the bridge itself does not
        /// remap it.
        /// </summary>
        void OnCertificateList(int count, CertificateNative* pCertificates)
        {
            List<CertificateManaged> certificates = new List<CertificateManaged>();
            for (int i = 0; i < count; i++)
            {
                CertificateNative* c = &pCertificates[i];
                certificates.Add(new CertificateManaged
                {
                    Name = Text(c->szName),
                    Location = (StoreLocation)c->nLocation,
                    Issuer = Text(c->szIssuer),
                    Expiration = Text(c->szExpiration),
                    Validity = Text(c->szValidity),
                    SerialNumber = Text(c->szSerialNumber),
                    index = c->nIndex,
                    bSelected = c->bSelected != 0
                });
            }
            Handler(h => h.CertificateList(certificates));
        }

        void OnAuthProfileList(AuthProfileListNative* pList)
        {
            List<AuthProfileManaged> authProfiles = new List<AuthProfileManaged>();
            // Goes through PropertyManaged and then re-wraps each item as AuthProfileManaged,
            // copying Name to name and Description to description.
            foreach (PropertyManaged p in ToPropertyList(pList->nCount, pList->pAuthProfiles))
            {
                authProfiles.Add(new AuthProfileManaged { name = p.Name, description = p.Description });
            }
            // The two header strings are copied after the list; both are null when the plugin
            // passed zero pointers.
            AuthProfileListManaged list = new AuthProfileListManaged
            {
                selectionListName = Text(pList->szSelectionListName),
                connectingServerName = Text(pList->szConnectingServerName),
                authProfiles = authProfiles
            };
            Handler(h => h.AuthProfileList(list));
        }
        #endregion

        #region IViaPlugin Members calling the plugin
        /// <summary>
        /// Takes effect for the next event; a null handler makes Handler drop events again.
        /// </summary>
        public void SetResponseHandler(IResponseHandler handler)
        {
            m_pHandler = handler;
        }

        /// <summary>
        /// The strings are marshalled as wide strings for this call only; level and category go
        /// through unchanged.
        /// </summary>
        public void DebugPrint(uint level, uint category, string file, string function, int line, string message)
        {
            fnClass_DebugPrint(level, category, file, function, line, message);
        }

        /// <summary>
        /// All eight arguments are forwarded in the same order; string arguments follow the Unicode
        /// marshalling of the import.
        /// </summary>
        public void DownloadProfile(string url, string userName, string password, string profile,
                                    int authType, string encodeType, string certFilteringCriteria, int certAuthPort)
        {
            fnClass_DownloadProfile(url, userName, password, profile, authType, encodeType, certFilteringCriteria, certAuthPort);
        }

        /// <summary>
        /// Forwards with no arguments; any result comes back later through the handler's events.
        /// </summary>
        public void CancelDownloadProfile()
        {
            fnClass_CancelDownloadProfile();
        }

        public void ConnectVPN()
        {
            fnClass_ConnectVPN();
        }

        /// <summary>
        /// The credentials cross as UTF-16 pointers that are valid only during the native call.
        /// </summary>
        public void SendXAuthDetails(int reaction, string userName, string password)
        {
            fnClass_SendXAuthDetails(reaction, userName, password);
        }

        /// <summary>
        /// Forwards the code and the PIN text as they are; a null pin goes out as a null pointer.
        /// </summary>
        public void OnUserPin(int code, string pin)
        {
            fnClass_OnUserPin(code, pin);
        }
        #endregion
    }
}
