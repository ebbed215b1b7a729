/*
 * Keeps the list of server entries (name and URL) shown to the user. The list is built once from
 * two sources: an admin list, stored as a binary value under HKLM, and a user list, stored in a
 * file under local application data. Both are decoded by MngdComponent and parsed as XML. The
 * visible collection holds the shown admin entries first and the user entries after them, so a
 * visible index minus the count of shown admin entries gives the position in the user list; edit
 * and delete rely on this. Only the user list is written back, as a whole file, after each add,
 * edit or delete. The selected index is saved as a DWORD under HKCU and is restored last in the
 * constructor, once the list exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace pelteNo.Utility
{
    /// <summary>
    /// Carries the new index to SelectionIndexChangeDelegate handlers. The event is declared with
    /// plain EventHandler, so handlers must cast the args to read it.
    /// </summary>
    public class EventArgsEx : EventArgs
    {
        public int SelectedIndex { get; set; }

    }

    internal class MultiProfileConfigContainer
    {
        /// <summary>
        /// The single shared instance, created by the first read of Instance.
        /// </summary>
        static MultiProfileConfigContainer _sThisObj;
        /// <summary>
        /// Parsed from the HKLM binary value. It stays null when that value is absent, empty or
        /// unreadable, and it is never written back.
        /// </summary>
        VPNServerConfiguration _vpnConfigurationAdmin;
        /// <summary>
        /// Parsed from the user file, or created by the first add. This is the only configuration
        /// that WriteUpdatedControllerListToFile saves.
        /// </summary>
        VPNServerConfiguration _vpnConfigurationUser;
        /// <summary>
        /// Holds the admin entries that have a non-blank name and URL, then the user entries that
        /// pass the same test. These are the same objects as in the two configuration lists.
        /// </summary>
        ObservableCollection<VPNController> _vpnControllers;
        /// <summary>
        /// -1 means no entry is selected.
        /// </summary>
        private int _selectedControllerIndex;

        public event EventHandler SelectionIndexChangeDelegate;
        public int SelectedControllerIndex
        {
            get { return _selectedControllerIndex; }
            set
            {
                // Rejects an index at or past the end before anything changes: with 3 entries, 3
                // throws and 2 passes. Negative values are not checked, so -1 passes and clears
                // the selection.
                if (value >= _vpnControllers.Count)
                {
                    throw new IndexOutOfRangeException("Index is out of controllers count range");
                }

                _selectedControllerIndex = value;
                // Saves the value in HKCU and sets the field again. If the HKCU key does not
                // exist, nothing is written, but the field set above still holds.
                UpdateControllerSelectionIndex(value);
                if (SelectionIndexChangeDelegate != null)
                {
                    // Raised on every successful set, including the restore in the constructor and
                    // resets, even when the value is unchanged.
                    SelectionIndexChangeDelegate(this, new EventArgsEx { SelectedIndex = value });
                }
            }
            
        }
        public ObservableCollection<VPNController> VpnControllers { get { return _vpnControllers; } }
        
        /// <summary>
        /// Both sources are read before the visible list is built. The selection is restored only
        /// at the end, because the SelectedControllerIndex setter checks against the list count and
        /// would reject any saved index while the list is empty.
        /// </summary>
        private MultiProfileConfigContainer()
        {
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_TRACE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "MultiProfileConfigContainer");
            _vpnControllers = new ObservableCollection<VPNController>();
            _selectedControllerIndex = -1;

            // Read admin configured configuratons, present in HKEY_LOCAL_MACHINE\SOFTWARE\<Vendr>\VIA\GatewayList
            ReadMultiProfileConfigFromReg();
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_DEBUG, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "Total number admin created multicontroller entries are " + ((_vpnConfigurationAdmin == null) ? 0 : _vpnConfigurationAdmin.VPNServerList.Count) );
              
            // Read user/local file configured configuratons, present in  %localappdata%\<Vendr>\<Product>\UserGatewayList.dat
            ReadMultiProfileConfigLocalFile();
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_DEBUG, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "Total number user created multicontroller entries are " + ((_vpnConfigurationUser == null) ? 0 : _vpnConfigurationUser.VPNServerList.Count) );

            if (_vpnConfigurationAdmin != null)
            {
                int cnt = 1;
                // An admin entry with a blank name or URL stays in the admin configuration but is
                // left out of the visible list; AdminEntryCount counts only the shown ones.
                _vpnConfigurationAdmin.VPNServerList.ForEach(p =>
                {
                    if (string.IsNullOrWhiteSpace(p.Name) == false && string.IsNullOrWhiteSpace(p.URL) == false)
                    {
                        _vpnControllers.Add(p);
                        Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_DEBUG, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "Admin entrie " + cnt + ": Name - " + p.Name + ",\tURL - " + p.URL);
                    }
                    else
                    {
                        Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_DEBUG, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "Skipping Admin entrie " + cnt + ": Name - " + p.Name + ",\tURL - " + p.URL);
                    }
                });
            }

            if (_vpnConfigurationUser != null)
            {
                int cnt = 1;
                // User entries follow all admin entries, which keeps the order that the index
                // arithmetic in edit and delete depends on. Blank user entries stay in the user
                // configuration and are saved back with it.
                _vpnConfigurationUser.VPNServerList.ForEach(p =>
                {
                    if (string.IsNullOrWhiteSpace(p.Name) == false && string.IsNullOrWhiteSpace(p.URL) == false)
                    {
                        _vpnControllers.Add(p);
                        Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_DEBUG, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "User entrie " + cnt + ": Name - " + p.Name + ",\tURL - " + p.URL);
                    }
                    else
                    {
                        Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_DEBUG, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "Skipping User entrie " + cnt + ": Name - " + p.Name + ",\tURL - " + p.URL);
                    }
                });
            }
            ReadSelectedControllerIndexFromReg();

        }

        /// <summary>
        /// Restores the last selection from HKCU\SOFTWARE\&lt;company name&gt;\VIA, where the
        /// company name comes from the executing assembly's file version info. Setting the property
        /// writes the value back and raises the change event. A missing key or value leaves -1. A
        /// saved index past the end of the list makes the setter throw before it assigns; the throw
        /// is caught and logged, so the selection stays -1.
        /// </summary>
        private void ReadSelectedControllerIndexFromReg()
        {
            try
            {
                string regKeyVersionPath = String.Format("{0}\\{1}\\{2}", @"SOFTWARE", (FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)).CompanyName, @"VIA");
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regKeyVersionPath))
                {
                    if (regKey != null)
                    {
                        // The cast needs a DWORD value. Any other kind throws
                        // InvalidCastException, which the catch below logs.
                        SelectedControllerIndex = (int) regKey.GetValue(@"SelectedControllerIndex", -1);
                        Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_INFO, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("ReadSelectedControllerIndexFromReg: Previously selected controller index - {0}",_selectedControllerIndex ));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_ERROR, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("ReadSelectedControllerIndexFromReg: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Reads %LOCALAPPDATA%\&lt;company&gt;\&lt;product&gt;\UserGatewayList.dat, decodes it and
        /// deserializes it. A missing file leaves _vpnConfigurationUser null. Any read, decode or
        /// parse error is logged and swallowed.
        /// </summary>
        private void ReadMultiProfileConfigLocalFile()
        {
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                path += @"\" + (FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)).CompanyName + @"\" + (FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)).ProductName + @"\UserGatewayList.dat";
                if (File.Exists(path))
                {
                    Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_VERBOSE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("ReadMultiProfileConfigLocalFile: User file {0} exist",path));
                    String xml = File.ReadAllText(path);
                    String xmlContent = MngdComponent.Instance.Decode(xml);
                    Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_VERBOSE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("ReadMultiProfileConfigLocalFile: User file contents",xmlContent));

                    _vpnConfigurationUser = ExtractXmlContent(xmlContent);

                    // Each loaded user entry saved without an Encodetype is given "utf-8".
                    for (int i = 0; i <_vpnConfigurationUser.VPNServerList.Count; i++)
                    {
                        if (_vpnConfigurationUser.VPNServerList[i].Encodetype == null)
                        {
                            const string EncodingType = "utf-8";
                            _vpnConfigurationUser.VPNServerList[i].Encodetype = EncodingType;
                        }   
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_ERROR, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("ReadMultiProfileConfigLocalFile: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Turns an XML string into a VPNServerConfiguration. The string goes through a UTF-8
        /// StreamWriter into a memory stream and is read back through an XmlReader. DTDs are
        /// prohibited and no resolver is set, so a document with a DTD throws and no external
        /// resource is fetched. Malformed XML, or a root other than MultiProfileConfig, also
        /// throws; both callers catch and log it.
        /// </summary>
        private VPNServerConfiguration ExtractXmlContent(string xml)
        {
            MemoryStream memoryStream = new MemoryStream();
            StreamWriter writer = new StreamWriter(memoryStream);
            writer.Write(xml);
            writer.Flush();

            // Rewinds the stream so the reader starts at the first written byte; otherwise the
            // reader would see nothing to read.
            memoryStream.Position = 0;
            StreamReader sr = new StreamReader(memoryStream);
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            XmlReader reader = XmlReader.Create(sr, settings);
            XmlSerializer Deserializer = new XmlSerializer(typeof(VPNServerConfiguration));
            return (VPNServerConfiguration)Deserializer.Deserialize(reader);
        }

        /// <summary>
        /// The admin list is a binary registry value under HKLM. Its bytes are read as UTF-8,
        /// decoded, and then parsed as XML. An absent or empty value leaves _vpnConfigurationAdmin
        /// null, and so does one that cannot be read, which is logged.
        /// </summary>
        private void ReadMultiProfileConfigFromReg()
        {
            const string SERVER_LIST = "GatewayList";
            string encodedServerList = null;
            string regKeyVersionPath = String.Format("{0}\\{1}\\{2}", @"SOFTWARE", (FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)).CompanyName, @"VIA");
            try
            {
                
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regKeyVersionPath))
                {
                    if (regKey != null)
                    {
                        // The cast expects a binary value. A value of another kind throws
                        // InvalidCastException, which ends in the catch below.
                        byte[] serverArray = (byte[]) regKey.GetValue(SERVER_LIST, null);
                        if (serverArray != null)
                            encodedServerList = Encoding.UTF8.GetString(serverArray, 0, serverArray.Length);
                        if (String.IsNullOrEmpty(encodedServerList))
                        {
                            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_INFO, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("ReadMultiProfileConfigFromReg: Either Reg key doesn't exist or empty"));
                            return;
                        }
                        Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_INFO, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("ReadMultiProfileConfigFromReg: Admin configured servers - {0}", encodedServerList));
                        string serverList = MngdComponent.Instance.Decode(encodedServerList);
                        Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_INFO, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("ReadMultiProfileConfigFromReg: Admin configured servers, after decode - {0}", serverList));
                       _vpnConfigurationAdmin = ExtractXmlContent(serverList);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_ERROR, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("ReadMultiProfileConfigFromReg: {0}, May be registry entry is corrupt", ex.Message) );
            }
        }

        /// <summary>
        /// Created on first access, so that first access does all the registry and file reads in
        /// the constructor.
        /// </summary>
        public static MultiProfileConfigContainer Instance
        {
            get
            {
                if (_sThisObj == null)
                {
                    _sThisObj = new MultiProfileConfigContainer();
                }
                return _sThisObj; 
            }
        }

        /// <summary>
        /// Opens the HKCU key as writable but does not create it, so nothing is stored when the key
        /// is absent. The value is written as a DWORD, which keeps -1 and reads back as -1 through
        /// the int cast on load.
        /// </summary>
        internal void UpdateControllerSelectionIndex(int userSelectedItem)
        {
            string regKeyVersionPath = String.Format("{0}\\{1}\\{2}", @"SOFTWARE", (FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)).CompanyName, @"VIA");
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regKeyVersionPath, true))
            {
                if (regKey != null)
                {
                    regKey.SetValue("SelectedControllerIndex", userSelectedItem, RegistryValueKind.DWord);
                    _selectedControllerIndex = userSelectedItem;
                    Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_DEBUG, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("User selected controller index - {0}", _selectedControllerIndex), "", "UpdateControllerSelectionIndex");
                }
            }
        }

        /// <summary>
        /// New entries are always user entries. The same object goes into the visible list and the
        /// saved list, and then the whole user file is rewritten. Errors are logged.
        /// </summary>
        internal void AddControllerEntry(string controllerName, string controllerUrl)
        {
            try
            {
                VPNController controller = new VPNController() { Name = controllerName, URL = controllerUrl };

                // Runs the add on the application dispatcher's thread and waits for it to finish,
                // so the collection's change notifications happen on that thread even when the
                // caller is on another one.
                Application.Current.Dispatcher.Invoke(new Action(() => { VpnControllers.Add(controller); }));
                
                // For the first user entry ever, starts a configuration with an empty list and
                // version 1.0 so that it can be serialized.
                if (_vpnConfigurationUser == null)
                {
                    _vpnConfigurationUser = new VPNServerConfiguration();
                    _vpnConfigurationUser.VPNServerList = new List<VPNController>();
                    _vpnConfigurationUser.ConfigurationVersion = float.Parse("1.0");
                }
                _vpnConfigurationUser.VPNServerList.Add(controller);
                WriteUpdatedControllerListToFile();
                
            }
            catch (Exception ex)
            {
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_ERROR, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("AddControllerEntry: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Serializes the whole user configuration, encodes the text with MngdComponent (the
        /// counterpart of the Decode used on load) and replaces UserGatewayList.dat. The directory
        /// is created first; that does nothing if it already exists. _vpnConfigurationUser must not
        /// be null. All three callers run this inside a try whose catch logs failures.
        /// </summary>
        private void WriteUpdatedControllerListToFile()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            path += @"\" + (FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)).CompanyName + @"\" + (FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)).ProductName;
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_VERBOSE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("WriteUpdatedControllerListToFile path: {0}",path));
            System.IO.Directory.CreateDirectory(path);
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_VERBOSE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "WriteUpdatedControllerListToFile created Directory");
            path += @"\UserGatewayList.dat";
            XmlSerializer Serializer = new XmlSerializer(_vpnConfigurationUser.GetType());

            StringWriter writer = new StringWriter();
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_VERBOSE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("WriteUpdatedControllerListToFile data",writer));
            Serializer.Serialize(writer, _vpnConfigurationUser);
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_VERBOSE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "WriteUpdatedControllerListToFile starting serialize");
            string data = MngdComponent.Instance.Encode(writer.ToString());
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_VERBOSE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("WriteUpdatedControllerListToFile encodedData:",data));
            File.WriteAllText(path, data);
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_VERBOSE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "WriteUpdatedControllerListToFile writing text to file");

        }

        /// <summary>
        /// Changes the name and URL of the visible entry, then of the user-list entry at the
        /// shifted index, and saves the file. For example, with 2 admin entries shown, visible
        /// index 3 maps to user index 1. Loaded and added entries are the same objects in both
        /// lists, so the second pair of assignments sets values already set. Errors are logged
        /// without their message.
        /// </summary>
        internal void UpdateControllerEntry(string controllerName, string controllerUrl, int selectedEntry)
        {
            try
            {
                _vpnControllers[selectedEntry].Name = controllerName;
                _vpnControllers[selectedEntry].URL = controllerUrl;
                int index = selectedEntry - AdminEntryCount;
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_VERBOSE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("UpdateControllerEntry index:" , index));

                _vpnConfigurationUser.VPNServerList[index].Name = controllerName;
                _vpnConfigurationUser.VPNServerList[index].URL = controllerUrl;
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_DEBUG, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("UpdateControllerEntry controllerName: controllerUrl ",controllerName,controllerUrl));
                WriteUpdatedControllerListToFile();
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_DEBUG, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "UpdateControllerEntry returned from WriteUpdatedControllerListToFile");


            }
            catch (Exception ex)
            {
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_DEBUG, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "Error in UpdateControllerEntry");
            }
        }

        /// <summary>
        /// True when no admin configuration was loaded or the index lies past the shown admin
        /// entries. With 2 shown admin entries, index 1 gives false and index 2 gives true.
        /// </summary>
        internal bool CanEntryBeEditedOrDeleted(int selectionIndex)
        {
            return _vpnConfigurationAdmin == null || selectionIndex >= AdminEntryCount;
        }

        /// <summary>
        /// The admin entries the visible list holds; those left out for a blank name or URL are not
        /// counted.
        /// </summary>
        private int AdminEntryCount
        {
            // VPNController does not override Equals, so Contains compares references and counts
            // only the admin objects that were actually added to the visible list.
            get { return (_vpnConfigurationAdmin == null) ? 0 : _vpnConfigurationAdmin.VPNServerList.Count(p => _vpnControllers.Contains(p)); }
        }

        /// <summary>
        /// Removes the entry from the visible list and, at the shifted index, from the user list.
        /// It then adjusts the selection and rewrites the file. The shift is computed before the
        /// removal.
        /// </summary>
        internal void DeleteControllerEntry(int selectionIndex)
        {
            try
            {
                int index = selectionIndex - AdminEntryCount;
                VpnControllers.RemoveAt(selectionIndex);
                _vpnConfigurationUser.VPNServerList.RemoveAt(index);
                // Shifts the selection down when an earlier entry is removed, so the same gateway
                // stays selected. For example, deleting 1 while 4 is selected gives 3. Deleting the
                // selected gateway leaves none selected.
                if (selectionIndex < SelectedControllerIndex)
                {
                    // Goes through the setter, so the new index is saved in HKCU and the change
                    // event is raised.
                    SelectedControllerIndex -= 1;
                }
                else if (selectionIndex == SelectedControllerIndex)
                {
                    SelectedControllerIndex = -1;
                }
                WriteUpdatedControllerListToFile();
            }
            catch (Exception ex)
            {
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_ERROR, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, String.Format("DeleteControllerEntry: {0}", ex.Message));
            }
        }

        internal bool CheckIfNameExist(string controllerName)
        {
            // Checks only user entries, by exact ordinal comparison; admin names are not
            // considered. With no user configuration the answer is false.
            return  _vpnConfigurationUser != null && _vpnConfigurationUser.VPNServerList.Find(p => p.Name == controllerName) != null;
        }

        internal bool IsControllerSelected()
        {
            // Any index from 0 up counts as a selection.
            return _selectedControllerIndex > -1;
        }

        internal void ResetControllerSelection()
        {
            // Goes through the setter, so -1 is also stored in HKCU and the change event is
            // raised.
            SelectedControllerIndex = -1;
        }

        /// <summary>
        /// Adds url as a new user entry under a generated name and selects it. The last visible
        /// index is the new entry because AddControllerEntry appends. A null url is logged and
        /// nothing changes.
        /// </summary>
        internal void AutoSave(string url)
        {
            if (url == null)
            {
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_ERROR, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "Url is expected to autosave", "", "AutoSave");
                return;
            }
            string serverName = CreateControllerName();
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_VERBOSE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, string.Format("Created a name {0} for Url - {1} and going to save",serverName, url), "", "DownloadCommand");
            AddControllerEntry(serverName, url);
            
            SelectedControllerIndex = VpnControllers.Count()-1;
        }

        /// <summary>
        /// Tries UserController1, UserController2 and so on until no user entry has that name. For
        /// example, with UserController1 and UserController2 taken, it returns UserController3.
        /// Only user names are checked.
        /// </summary>
        private string CreateControllerName()
        {
            int cnt = 1;
            String defaultControllerName = "UserController" + cnt;
            while (CheckIfNameExist(defaultControllerName))
            {
                // Swaps the counter text for the next number, so "UserController1" becomes
                // "UserController2".
                defaultControllerName = defaultControllerName.Replace(cnt.ToString(), (++cnt).ToString());
            }
            return defaultControllerName;
        }

        /// <summary>
        /// When nothing is selected, saves address as a new entry and selects it. When an entry is
        /// selected, the list and the selection are left as they are.
        /// </summary>
        internal void UpdateControllerOrItsSelection(string address)
        {
            if (SelectedControllerIndex == -1)
            {
                Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_DEBUG, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "Auto saving by the plugin due to app upgrade from older versions", "", "UpdateControllerOrItsSelection");
                AutoSave(address);
            }
            Logger.DebugPrint(VIAPluginBridge.LOG_LEVEL.LOG_LVL_VERBOSE, VIAPluginBridge.DEBUG_FLAGS.GATEWAY_LIST_MGMT, "Auto saving by the plugin due to app upgrade is ignored", "", "UpdateControllerOrItsSelection");

        }
    }

    /// <summary>
    /// Root element MultiProfileConfig with a Version attribute. Both the registry value and the
    /// user file deserialize into this shape; only the user copy is serialized.
    /// </summary>
    [XmlRoot(ElementName = @"MultiProfileConfig")]
    public class VPNServerConfiguration
    {
        [XmlAttribute(@"Version")]
        public float ConfigurationVersion { get; set; }
        /// <summary>
        /// Serialized as a VPNServerList element that holds one element per entry.
        /// </summary>
        public List<VPNController> VPNServerList { get; set; }
    }

    /// <summary>
    /// One server entry. Only Name and URL raise PropertyChanged, so listeners are not told about
    /// changes to the other properties.
    /// </summary>
    public class VPNController : PropertyChangeNotifier
    {
        string _name;
        string _url;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string URL
        {
            get { return _url; }
            set
            {
                _url = value;
                OnPropertyChanged("URL");
            }
        }

        public string AuthProfile { get; set; }
        public string AuthProfileDesc { get; set; }
        public Int32 Authtype { get; set; }
        /// <summary>
        /// Set to "utf-8" when a user-file entry has none.
        /// </summary>
        public string Encodetype { get; set; }
        public string CertFilteringCriteria { get; set; }
        public int CertAuthPort { get; set; }

    }

    /// <summary>
    /// Base class whose OnPropertyChanged raises PropertyChanged with the given property name.
    /// </summary>
    public class PropertyChangeNotifier : System.ComponentModel.INotifyPropertyChanged
    {
        // *************************Class members ************************

        // Event Handlers
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // Event Invokers
        protected void OnPropertyChanged(string propertyName)
        {
            // Skipped when nobody has subscribed.
            if (PropertyChanged != null)
            {
                System.ComponentModel.PropertyChangedEventArgs eventArgs = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, eventArgs);
            }
        }
    }
}
