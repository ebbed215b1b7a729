using System;
using System.Runtime.InteropServices;

namespace VIAPluginBridge
{
    #region Declaration for Managed (C#) enums and structures shared with the plugin
    /// <summary>
    /// Windows session changes passed on to the plugin. Each meaning is defined once; the other
    /// spellings used by the GUI are aliases of it.
    /// </summary>
    public enum SYSTEM_STATE_CHANGE_MANAGED
    {
        SSC_LOG_OFF = 0,
        SSC_SHUT_DOWN,
        SSC_RESUME,
        SSC_SUSPEND,
        SESSION_LOGOFF = SSC_LOG_OFF,
        SYSTEM_SHUTDOWN = SSC_SHUT_DOWN
    };

    /// <summary>
    /// Log levels written through DebugPrint, from the most to the least severe.
    /// </summary>
    public enum LOG_LEVEL
    {
        LOG_LVL_ERROR = 1,
        LOG_LVL_WARN,
        LOG_LVL_INFO,
        LOG_LVL_DEBUG,
        LOG_LVL_TRACE,
        LOG_LVL_VERBOSE,
        LOG_LVL_CALLTRACE,

        ERROR = LOG_LVL_ERROR,
        LOG_ERROR = LOG_LVL_ERROR,
        LOG_WARN = LOG_LVL_WARN,
        INFO = LOG_LVL_INFO,
        LOG_INFO = LOG_LVL_INFO,
        L_INFO = LOG_LVL_INFO,
        DEBUG = LOG_LVL_DEBUG,
        LOG_DEBUG = LOG_LVL_DEBUG,
        L_DEBUG = LOG_LVL_DEBUG,
        TRACE = LOG_LVL_TRACE,
        VERBOSE = LOG_LVL_VERBOSE,
        CALLTRACE = LOG_LVL_CALLTRACE
    };

    /// <summary>
    /// Trace levels of the page animator; they share the numbers of LOG_LEVEL.
    /// </summary>
    public enum TraceLevel
    {
        ERROR = LOG_LEVEL.LOG_LVL_ERROR,
        TRACE1 = LOG_LEVEL.LOG_LVL_TRACE
    };

    public enum ETraceCategory
    {
        VIA_TRACE_CAT_SYSTEM_BIT_MASK = DEBUG_FLAGS.DBG_UI
    };

    /// <summary>
    /// NETWORK_TRUSTINESS_UNKNOWN is the value before the plugin has reported the network;
    /// NETWORK_UNKNOWN is a network the plugin could not classify.
    /// </summary>
    public enum NETWORK_TRUSTINESS
    {
        NETWORK_TRUSTINESS_UNKNOWN = 0,
        NETWORK_UNKNOWN,
        NETWORK_TRUSTED,
        NETWORK_UNTRUSTED,
        NETWORK_WAIT,
        NT_TRUSTED = NETWORK_TRUSTED,
        NT_NETWORK_TRUSTED = NETWORK_TRUSTED
    };

    public enum NET_TUNNEL_TYPE
    {
        TUNNEL_UNKNOWN = 0,
        SPLIT_TUNNEL,
        FULL_TUNNEL
    };

    public enum SECURITY_TYPE
    {
        SECURITY_UNKNOWN = 0,
        SECURITY_SSL,
        SECURITY_IPSEC
    };

    public enum STATUS_CODE
    {
        STATUS_SUCCESS = 0,
        STATUS_ERROR
    };

    /// <summary>
    /// The step of a profile download that a status reports. The two download pages name the
    /// same steps differently, so each step is defined once with its alias.
    /// </summary>
    public enum PROFILE_OPERATION_TYPE
    {
        ST_PROFILE_LIST = 0,
        AT_PROFILE_LIST,
        ROLE_SELECTION_DATA,
        DOWNLOAD,
        OP_ADD = ST_PROFILE_LIST,
        OP_SYNC = AT_PROFILE_LIST,
        OP_GETPROFILES = ROLE_SELECTION_DATA,
        OP_DOWNLOAD_PROFILE_COMPLETE = DOWNLOAD
    };

    /// <summary>
    /// The current network as the plugin reports it.
    /// </summary>
    public class NetworkInfo
    {
        public string szNetworkId;
        public string szConnectionType;
        public int iConnectionSpeed;
        public string szLocalIp;
        public string szRemoteIp;
    }
    #endregion
}
