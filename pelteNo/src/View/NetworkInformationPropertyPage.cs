/*
 * Defines the Network settings tab: NetworkViewModel exposes a fixed list of name/value rows for a
 * view to show, each row raising a change notification when its Value changes. The constructor
 * builds the rows in a set order and registers callbacks with the shared MngdComponent. Those
 * callbacks later push the assigned IP, packet counts and last logon time into rows addressed by
 * position.
 */
using System;
using System.Collections.Generic;
using pelteNo.Utility;
using System.Windows;
using System.Windows.Controls;

namespace pelteNo.View
{
    /// <summary>
    /// One labelled row; only Value raises a notification, so a later change to Name would not
    /// refresh a binding.
    /// </summary>
    class NetworkAttributes : PropertyChangeNotifier
    {
        private string val;
        public string Name { get; set; }
        public string Value
        {
            get
            {
                return val;
            }
            set
            {
                val = value;
                this.OnPropertyChanged("Value");
            }
        }
    }

    class NetworkViewModel : ISettingPage
    {
        private List<NetworkAttributes> _nwAttributeList;
        private MngdComponent _mngdComp;
        private NetworkInformation _networkInfo;

        public NetworkInformation NetworkInfo
        {
            get
            {
                return _networkInfo;
            }
            set
            {
                _networkInfo = value;
            }
        }
        public List<NetworkAttributes> NwAttributeList
        {
            get
            {
                return _nwAttributeList;
            }
            set
            {
                _nwAttributeList = value;
            }
        }
        public string Name
        {
            get
            {
                return "Network";
            }
        }
        public string Logo
        {
            get
            {
                return "4";
            }
        }
        public string AccessibleName
        {
            get
            {
                return "Network Image";
            }
        }
        public NetworkViewModel()
        {
            // Holds the shared NetworkInformation instance, kept apart from the row list; the
            // callbacks below write to the rows, not to this object.
            _networkInfo = NetworkInformation.NetworkInformationInstance;
            _nwAttributeList = new List<NetworkAttributes>();
            // Row order is part of the contract: the handlers below address rows 4, 6 and 7 by
            // index, so inserting or reordering rows here shifts which label they update.
            _nwAttributeList.Add(new NetworkAttributes { Name = "SSID", Value = "" });
            _nwAttributeList.Add(new NetworkAttributes { Name = "Connection Type", Value = "" });
            _nwAttributeList.Add(new NetworkAttributes { Name = "Connection Speed", Value = "" });
            _nwAttributeList.Add(new NetworkAttributes { Name = "Local IP", Value = "" });
            _nwAttributeList.Add(new NetworkAttributes { Name = "Assigned IP", Value = "" });
            _nwAttributeList.Add(new NetworkAttributes { Name = "Remote Server IP Address", Value = "" });
            _nwAttributeList.Add(new NetworkAttributes { Name = "VIA Packets Sent/Received", Value = "0/0" });
            _nwAttributeList.Add(new NetworkAttributes { Name = "Last Logon Time", Value = "" });
            _mngdComp = MngdComponent.Instance;
            _mngdComp.VirtualIPUpdateHandler = (p) => OnVirtualIPUpdate(p);
            _mngdComp.IpExchangeUpdates = (p1, p2) => OnIpExchangeUpdates(p1, p2);
            _mngdComp.LastLogonTimeUpdateHandler = (p) => OnLastLogonTimeUpdate(p);
        }

        private void OnIpExchangeUpdates(uint p1, uint p2)
        {
            // Formats the two counts as first/second, so 12 and 30 become "12/30", the same shape
            // as the "0/0" starting text of this row.
            _nwAttributeList[6].Value = p1.ToString() + "/" + p2.ToString();
        }

        private void OnVirtualIPUpdate(string ipAddress)
        {
            _nwAttributeList[4].Value = ipAddress;
        }

        private void OnLastLogonTimeUpdate(string lastLogonTime)
        {
            _nwAttributeList[7].Value = lastLogonTime;
        }

    }
}
