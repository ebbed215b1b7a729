/*
 * Holds the current network details as display strings that raise change notifications, in one
 * shared instance reached through NetworkInformationInstance. UpdateNetworkInformation copies
 * fields from a VIAPluginBridge NetworkInfo record into the properties and turns the numeric
 * connection speed into a unit string with ConvertTheUnits. Each property setter stores its value
 * and then notifies listeners by the property's name. The private constructor makes every caller
 * share the instance created on first access.
 */
using pelteNo.Utility;
using VIAPluginBridge;

namespace pelteNo.View
{
    /// <summary>
    /// Container for storing current network information 
    /// </summary>
    class NetworkInformation : PropertyChangeNotifier
    {
        #region Local members
        /// <summary>
        /// Backing fields for the notifying properties below; every value is kept as a display
        /// string, so numbers such as the speed are stored already formatted.
        /// </summary>
        private string _networkId;
        private string _connectionType;
        private string _connectionSpeed;
        private string _localIP;
        private string _assignedIP;
        private string _remoteIP;
        private string _ipPacketsExchange;
        private string _lastLogonTime;
        #endregion Local members

        #region Public methods
        public string NetworkId
        {
            get
            {
                return _networkId;
            }
            set
            {
                _networkId = value;
                // The string passed must match the property name exactly, or bindings on this
                // property will not refresh; the same holds for each setter below.
                OnPropertyChanged("NetworkId");
            }
        }
        public string ConnectionType
        {
            get
            {
                return _connectionType;
            }
            set
            {
                _connectionType = value;
                OnPropertyChanged("ConnectionType");
            }
        }
        public string ConnectionSpeed
        {
            get
            {
                return _connectionSpeed;
            }
            set
            {
                _connectionSpeed = value;
                OnPropertyChanged("ConnectionSpeed");
            }
        }
        public string LocalIP
        {
            get
            {
                return _localIP;
            }
            set
            {
                _localIP = value;
                OnPropertyChanged("LocalIP");
            }
        }
        public string AssignedIP
        {
            get
            {
                return _assignedIP;
            }
            set
            {
                _assignedIP = value;
                OnPropertyChanged("AssignedIP");
            }
        }
        public string RemoteIP
        {
            get
            {
                return _remoteIP;
            }
            set
            {
                _remoteIP = value;
                OnPropertyChanged("RemoteIP");
            }
        }
        public string IpPacketsExchange
        {
            get
            {
                return _ipPacketsExchange;
            }
            set
            {
                _ipPacketsExchange = value;
                OnPropertyChanged("IpPacketsExchange");
            }
        }
        public string LastLogonTime
        {
            get
            {
                return _lastLogonTime;
            }
            set
            {
                _lastLogonTime = value;
                OnPropertyChanged("LastLogonTime");
            }
        }

        /// <summary>
        /// Only NetworkId, ConnectionType, ConnectionSpeed, LocalIP and RemoteIP are written here;
        /// AssignedIP, IpPacketsExchange and LastLogonTime keep their previous values.
        /// </summary>
        public void UpdateNetworkInformation(NetworkInfo nwInfo)
        {
            this.NetworkId = nwInfo.szNetworkId;
            this.ConnectionType = nwInfo.szConnectionType;
            // The speed is cast to uint before formatting; for example 54000000 becomes "54 Mbps".
            this.ConnectionSpeed = ConvertTheUnits((uint)nwInfo.iConnectionSpeed);
            this.LocalIP = nwInfo.szLocalIp;

            // An empty remote address leaves the previous RemoteIP in place, so a reading without
            // a remote server does not blank the shown value; a null value is not equal to "" and
            // is assigned.
            if (nwInfo.szRemoteIp != "")
            {
                this.RemoteIP = nwInfo.szRemoteIp;
            }
        }

        /// <summary>
        /// Picks the largest unit the value strictly exceeds and divides by 1000 per step with
        /// integer division, dropping the remainder: 1500000 gives "1 Mbps", exactly 1000000 is not
        /// above the limit and gives "1000 Kbps", and 999 gives "999 bps".
        /// </summary>
        public string ConvertTheUnits(uint bits)
        {
            string dataSpeed;
            uint speed = 0;
            if (bits > (1000 * 1000))
            {
                dataSpeed = " Mbps";
                speed = (bits / 1000 / 1000);
            }
            else if (bits > (1000))
            {
                dataSpeed = " Kbps";
                speed = (bits / 1000);
            }
            else
            {
                dataSpeed = " bps";
                speed = bits;
            }
            return (speed.ToString() + dataSpeed);
        }
        #endregion Public methods

        /// <summary>
        /// Added for singleton object for Network information share between clases
        /// </summary>
        #region Singleton object
        private NetworkInformation() { }
        /// <summary>
        /// Created on the first read of NetworkInformationInstance and returned on every later
        /// read, so all view models see the same property values.
        /// </summary>
        private static NetworkInformation _sNetworkInformationInstance = null;
        public static NetworkInformation NetworkInformationInstance
        {
            get
            {
                if (_sNetworkInformationInstance == null)
                {
                    _sNetworkInformationInstance = new NetworkInformation();
                }
                return _sNetworkInformationInstance;
            }
            private set
            {
                _sNetworkInformationInstance = value;
            }
        }
        #endregion Singleton object
    }
}
