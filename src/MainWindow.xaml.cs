/*
 * Runs the main window of a multicast device-discovery tool. The constructor reads settings files
 * under the install directory (log rotation, language, multicast group, default adapter, refresh
 * rate), builds the device and adapter grid columns, and may show a compatibility prompt. Pressing
 * On binds the shared UDP client to the chosen adapter, joins the group and starts three
 * background threads. Listener puts received strings on Globals.PACKETQUEUE, PacketProcessor
 * parses them into devicesTable keyed by physical address, and SenderCMD01Q sends the fixed query
 * and counts down to the next one. Worker threads coordinate through volatile flags and reach the
 * UI only through Dispatcher.Invoke, while sorting, search and language changes rebuild the list
 * view from devicesTable.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;

using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using System.Xml;
using System.Text;


namespace CALRILIO
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The order of these steps matters: every path is built on INSTALL_PATH, LANGUAGE_TABLE
        /// must be loaded before anything indexes it, GetNics needs DEFAULT_NIC from GetMcastInfo,
        /// and SetMcastInfo needs the adapter address chosen by GetNics.
        /// </summary>
        public MainWindow()
        {                        
            // The working directory is the base for every file used here; the trailing backslash
            // lets later code append names such as "Logs\\" directly.
            Globals.INSTALL_PATH = (System.IO.Directory.GetCurrentDirectory() + "\\");

            // The log file is chosen first so that the LogTimestamp calls that follow have a
            // target when the queue is written out in OnClosed.
            SetupLogFiles();  Globals.LogTimestamp("SetupLogFiles");

            InitializeComponent();  Globals.LogTimestamp("InitializeComponent");            

            SetUpColumns(); Globals.LogTimestamp("SetUpColumns");

            // Reads only the saved language name; LanguageSelect turns it into the string table
            // that the next calls index.
            GetDefaultLanguage();  Globals.LogTimestamp("GetDefaultLanguage");       

            LanguageSelect(); Globals.LogTimestamp("LanguageSelect");

            SetMainWindowLanguage(); Globals.LogTimestamp("SetMainWindowLanguage");

            // The query text is stored once in Globals.CMD_01_Q and is sent unchanged by every
            // send cycle.
            StoreCMD01Q(); Globals.LogTimestamp("StoreCMD01Q");

            GetMcastInfo(); Globals.LogTimestamp("GetMcastInfo");

            // GetNics sets NETWORK_INTERFACE_IP, which SetMcastInfo uses next to build the receive
            // end point.
            GetNics(); Globals.LogTimestamp("GetNics");

            SetMcastInfo(); Globals.LogTimestamp("SetMcastInfo");
          
            // Needs LANGUAGE_TABLE for the seconds/minutes label, so it must follow
            // LanguageSelect.
            GetRefreshRate(); Globals.LogTimestamp("GetRefreshRate");

            // The local IPv4 address becomes the prefix of the loopback test payload, which
            // XmlParser recognises by exact string match.
            Globals.LOCALIPADDRESS = GetLocalIp(); Globals.LogTimestamp("GetLocalIp");

            McastIpAddressTextBox.Text = Globals.MULTICAST_ADDRESS; Globals.LogTimestamp("McastIpAddressTextBox");

            McastPortTextBox.Text = Globals.MULTICAST_PORT.ToString(); Globals.LogTimestamp("McastPortTextBox");            

            // The transaction counter starts at 1, and its padded string form matches the TNS
            // value written in CMD_01_Q.
            _intTns = 1; Globals.LogTimestamp("_intTns");
            _strTns = "00000001"; Globals.LogTimestamp("_strTns");
            // Thirty seconds is only a start value; UpdateTransmissionValue overwrites it from the
            // slider at the top of every send cycle.
            _autoRefreshDuration = 30;  Globals.LogTimestamp("_autoRefreshDuration");
            _enqueuePackets = true;  Globals.LogTimestamp("_enqueuePackets");
            // Starting with a pending refresh means the first countdown tick after On clears the
            // table, resets the counter and sends the query again at once; until then
            // SelectionChanged keeps Configure disabled.
            _manualRefresh = true;  Globals.LogTimestamp("_manualRefresh");
            _sortAscending = true;  Globals.LogTimestamp("_sortAscending");
            // Both stop flags stay true until OnButton_Click clears them just before starting the
            // threads.
            _stopListening = true;  Globals.LogTimestamp("_stopListening");
            _stopSending = true; Globals.LogTimestamp("_stopSending");
            // OnButton_Click takes its first-start branch only while this is false;
            // PacketProcessor sets it true once it runs.
            _listenerReady = false; Globals.LogTimestamp("_listenerReady");
            _idleMode = false; Globals.LogTimestamp("_idleMode");
            _autoRefreshOn = false; Globals.LogTimestamp("_autoRefreshOn");
            _clientActive = false; Globals.LogTimestamp("_clientActive");

            UpdateButton(ConfigureButton, ConfigureButton_logo, false); Globals.LogTimestamp("UpdateButton(ConfigureButton)");
            UpdateButton(RefreshButton, RefreshButton_logo, false); Globals.LogTimestamp("UpdateButton(RefreshButton)");

            // Leaves On as the only enabled button, so nothing can be configured or refreshed
            // before the socket is set up.
            LoadLogos(); Globals.LogTimestamp("LoadLogos");

            // A missing or unreadable ShowCompatibilityPrompt.ini keeps "YES" and the prompt
            // appears; any other first line, including an empty file that yields null, suppresses
            // it.
            string showPrompt = "YES";
            try
            {
                StreamReader sr1 = new StreamReader(Globals.INSTALL_PATH + "Initializations\\ShowCompatibilityPrompt.ini");
                showPrompt = sr1.ReadLine();
                sr1.Close();
            }
            catch
            {
                // Do nothing
            }

            if (showPrompt == "YES")
            {
                CompatibilityPrompt cp = new CompatibilityPrompt(true);
                cp.ShowDialog();
            }
            
        }
        /// <summary>
        /// Rotates over five log files. A stored 3 gives Log4.txt, a stored 5 wraps to Log1.txt,
        /// and a missing or unparsable LastLog.txt leaves the start value 5, which also wraps to
        /// Log1.txt.
        /// </summary>
        private void SetupLogFiles()
        {
            int logFileNumber = 5;
            try
            {
                StreamReader sr = new StreamReader(Globals.INSTALL_PATH + "Logs\\LastLog.txt");
                logFileNumber = Int32.Parse(sr.ReadLine());
                sr.Close();
            }
            catch
            {
                // do nothing
            }

            if (logFileNumber == 5) logFileNumber = 1;
            else logFileNumber++;

            try
            {
                // The chosen number is written back so the next start moves on to the following
                // file.
                StreamWriter sw = new StreamWriter(Globals.INSTALL_PATH + "Logs\\LastLog.txt");
                sw.WriteLine(logFileNumber.ToString());
                sw.Close();
            }
            catch
            {
                // do nothing
            }

            Globals.LOGFILENAME = "Log" + logFileNumber.ToString() + ".txt";

            try
            {
                // Truncates the chosen file so it holds only this session's log after OnClosed
                // appends the queue.
                File.WriteAllText(Globals.INSTALL_PATH + "Logs\\" + Globals.LOGFILENAME, string.Empty);
            }
            catch
            {
                // do nothing
            }
        }
        /// <summary>
        /// Enables or disables a button and swaps its image to a file named from the Image
        /// control's name: the text up to and including the last underscore, followed by
        /// enabled.png or disabled.png.
        /// </summary>
        private void UpdateButton(Button btn, Image img, Boolean enabled)
        {
            btn.IsEnabled = enabled;

            string imgStatus = "enabled.png";
            if (!enabled) imgStatus = "disabled.png";

            string imgName = img.Name;
            // For "OnButton_logo" the last underscore is at index 8, so count is 9 and the name
            // becomes "OnButton_disabled.png"; a name with no underscore gives count 0 and just
            // "enabled.png".
            int count = imgName.LastIndexOf("_") + 1;

            imgName = imgName.Substring(0, count) + imgStatus;

            BitmapImage bmp = new BitmapImage();
            // BitmapImage properties such as UriSource are accepted only between BeginInit and
            // EndInit.
            bmp.BeginInit();
            bmp.UriSource = new Uri(Globals.INSTALL_PATH + "Images\\MainWindow\\" + imgName);
            img.Source = bmp;
            bmp.EndInit();
        }
        private void LoadLogos()
        {
            UpdateButton(OnButton, OnButton_logo, true);
            UpdateButton(OffButton, OffButton_logo, false);
            UpdateButton(RefreshButton, RefreshButton_logo, false);
            UpdateButton(ConfigureButton, ConfigureButton_logo, false);
            UpdateButton(DirectIpButton, DirectIpButton_logo, false);
        }
        /// <summary>
        /// Builds the discovery query: command 01 with flag Q, encryption YES, fixed source and
        /// destination physical fields and transaction number. XmlParser later passes only replies
        /// with command 01 and flag R to CMD_01_R.
        /// </summary>
        private void StoreCMD01Q()
        {
            Globals.CMD_01_Q = "<?xml version=\"1.0\"?><MCAST-MSG><HEADER><MSGTYPE><CMD>01</CMD><FLAG>Q</FLAG><ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>"
               + "000000000000"
               + "</PHY></SOURCE><DEST><LOG>Dev</LOG><PHY>"
               + "FFFFFFFFFFFF"
               + "</PHY></DEST><TNS>"
               + "00000001"
               + "</TNS><TICKET>000000</TICKET></HEADER><DATA></DATA></MCAST-MSG>";
        }
        /// <summary>
        /// Linear search of devicesTable by IP address text; an exception while enumerating, such
        /// as the table being changed by another thread, returns false.
        /// </summary>
        private bool ContainsIpaddr(string ipaddr)
        {
            try
            {
                foreach (KeyValuePair<string, Device> entry in MainWindow.devicesTable)
                {   //     key              Device attribute
                    if (entry.Value.ipAddress == ipaddr)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Fills nicsTable and NicsListView with every Wi-Fi or Ethernet adapter's IPv4 address,
        /// then picks the adapter the window will use.
        /// </summary>
        private void GetNics()
        {
            bool foundDefaultNic = false;
            int debugCount = 0;

            // debugCount counts every interface, filtered or not, so the index in the logged
            // message identifies which interface failed.
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                try
                {
                    if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                        netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        foreach (UnicastIPAddressInformation ip in netInterface.GetIPProperties().UnicastAddresses)
                        {
                            try
                            {
                                if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    // The table is keyed by adapter name, so an adapter with a
                                    // second IPv4 address makes Add throw; the inner catch logs it
                                    // and only the first address is kept.
                                    nicsTable.Add(netInterface.Name, new Nic { nicName = netInterface.Name, nicIp = ip.Address });
                                    NicsListView.Items.Add(nicsTable[netInterface.Name]);

                                    // The comparison is exact and case-sensitive against the name
                                    // read from CALRILIO.ini.
                                    if (netInterface.Name == Globals.DEFAULT_NIC) foundDefaultNic = true;
                                }
                            }
                            catch
                            {
                                // NOTE: DEBUGGING ONLY
                                Globals.LogTimestamp("GetNics() exception A [" + debugCount.ToString() + "]");
                            }
                        }
                    }
                }
                catch
                {
                    // NOTE: DEBUGGING ONLY
                    Globals.LogTimestamp("GetNics() exception B [" + debugCount.ToString() + "]");
                }

                debugCount++;
            }

            if (foundDefaultNic)
            {
                CurrentNicTextBox.Text = Globals.DEFAULT_NIC;
                // Reading by name is safe here because foundDefaultNic is set only after that name
                // was added to nicsTable.
                Globals.NETWORK_INTERFACE_IP = nicsTable[Globals.DEFAULT_NIC].nicIp;
            }
            else if (NicsListView.Items.Count == 0)
                // No adapter has an IPv4 address: any address, so the window still opens
                Globals.NETWORK_INTERFACE_IP = IPAddress.Any;
            else
            {
                // This falls back to the first listed adapter.
                NicsListView.SelectedIndex = 0;
                // Setting SelectedIndex to 0 first makes SelectedItem the first adapter in listing
                // order.
                Nic nic = (Nic)NicsListView.SelectedItem;

                CurrentNicTextBox.Text = nic.nicName;
                Globals.NETWORK_INTERFACE_IP = nic.nicIp;

                // The fallback is written back to CALRILIO.ini, so the next start finds it as the
                // default.
                SaveAsDefaultNic(nic.nicName);
            }
        }
        /// <summary>
        /// CALRILIO.ini is three "KEY:value" lines in fixed order: address, port, default adapter. Only
        /// the text after the first colon is used, and anything after a second colon is dropped.
        /// </summary>
        private void GetMcastInfo()
        {
            // Values are held in locals and copied to Globals only after all three lines are read,
            // so a short or broken file leaves no partial settings.
            String ipAddr = "";
            String port = "";
            String defaultNic = "";
            StreamReader readFile = null;

            try
            {
                //  Read multicast info from file
                readFile = new StreamReader(Globals.INSTALL_PATH + "Initializations\\CALRILIO.ini");

                String line = readFile.ReadLine();
                // For a line "MULTICAST_PORT:8080" the tokens are "MULTICAST_PORT" and "8080", and
                // the second token is kept.
                String[] tokens = line.Split(':');
                ipAddr = tokens[1];

                line = readFile.ReadLine();
                tokens = line.Split(':');
                port = tokens[1];

                // A missing third line makes ReadLine return null and Split throw, so the defaults
                // below replace the address and port read above.
                line = readFile.ReadLine();
                tokens = line.Split(':');
                defaultNic = tokens[1];

                readFile.Close();

                //  Save data to globals
                Globals.MULTICAST_ADDRESS = ipAddr;
                // A non-numeric port throws here and sends control to the fallback, which also
                // resets MULTICAST_ADDRESS.
                Globals.MULTICAST_PORT = Convert.ToInt32(port);
                Globals.DEFAULT_NIC = defaultNic;
            }
            catch
            {
                // IF file is opened, corrupt, or missing, use default group info
                if (readFile != null) readFile.Close();
                // The fallback leaves DEFAULT_NIC untouched, so GetNics then falls back to the
                // first listed adapter.
                Globals.MULTICAST_ADDRESS = "239.192.20.20";
                Globals.MULTICAST_PORT = 8080;
            }
        }
        /// <summary>
        /// Turns the address and port text into the end points used to send to the group and to
        /// bind the receive socket; IPAddress.Parse accepts only a literal address.
        /// </summary>
        private void SetMcastInfo()
        {
            // IP address: source and destination
            Globals.MCASTADDR = IPAddress.Parse(Globals.MULTICAST_ADDRESS);

            // End point for sender
            Globals.SENDEREP = new IPEndPoint(Globals.MCASTADDR, Globals.MULTICAST_PORT);

            // End point for receiver (on the selected network interface)
            Globals.RECEIVEREP = new IPEndPoint(Globals.NETWORK_INTERFACE_IP, Globals.MULTICAST_PORT);
        }
        /// <summary>
        /// Rewrites the whole of CALRILIO.ini, carrying over the current group address and port, so the
        /// three-line layout GetMcastInfo expects is kept.
        /// </summary>
        private void SaveAsDefaultNic(string nicName)
        {
            // StreamWriter without append mode replaces the old file; a write failure is not
            // caught here and reaches the caller.
            StreamWriter writer = new StreamWriter(Globals.INSTALL_PATH + "Initializations\\CALRILIO.ini");
            writer.WriteLine("MULTICAST_ADDRESS:" + Globals.MULTICAST_ADDRESS);
            writer.WriteLine("MULTICAST_PORT:" + Globals.MULTICAST_PORT);
            writer.WriteLine("DEFAULT_NIC:" + nicName);
            writer.Close();
        }
        /// <summary>
        /// RefreshRate.ini holds one line "value|UNIT". For "5|MIN" the slider gets 5, the combo
        /// box index 1 and the label entry 31; a value of exactly "1" uses entry 30 instead.
        /// </summary>
        private void GetRefreshRate()
        {
            try
            {
                //  Read refresh rate from file
                StreamReader readFile = new StreamReader(Globals.INSTALL_PATH + "Initializations\\RefreshRate.ini");

                string[] tokens = readFile.ReadLine().Split('|');
                TransmissionSlider.Value = Convert.ToInt32(tokens[0]);

                // Entries 28/29 are used for a value of 1 and for other values in seconds, and
                // 30/31 in the same way for minutes.
                if (tokens[1] == "SEC")
                {
                    SecMinComboBox.SelectedIndex = 0;
                    SecMinFreqLabel.Content = Globals.LANGUAGE_TABLE[29];
                    if (tokens[0] == "1") SecMinFreqLabel.Content = Globals.LANGUAGE_TABLE[28];
                }
                else if (tokens[1] == "MIN")
                {
                    SecMinComboBox.SelectedIndex = 1;
                    SecMinFreqLabel.Content = Globals.LANGUAGE_TABLE[31];
                    if (tokens[0] == "1") SecMinFreqLabel.Content = Globals.LANGUAGE_TABLE[30];
                }

                readFile.Close();
            }
            catch
            {
                // Any read or parse failure, including a missing file or a line without '|', falls
                // back to 30 seconds.
                TransmissionSlider.Value = 30;
                SecMinComboBox.SelectedIndex = 0;
            }


        }
        private void GetDefaultLanguage()
        {
            try
            {
                StreamReader sr = new StreamReader(Globals.INSTALL_PATH + "Languages\\Default.txt");
                // Only the first line is used; it must match one of the upper-case names
                // LanguageSelect tests.
                Globals.LANGUAGE_SELECTION = sr.ReadLine();
                sr.Dispose();
                sr.Close();
            }
            catch
            {
                StreamReader sr = new StreamReader(Globals.INSTALL_PATH + "Languages\\Default.txt");
                Globals.LANGUAGE_SELECTION = sr.ReadLine();
                sr.Dispose();
                sr.Close();
            }
        }
        /// <summary>
        /// Picks the language file from LANGUAGE_SELECTION, bolds the matching menu item, saves the
        /// choice and reloads LANGUAGE_TABLE from the file.
        /// </summary>
        private void LanguageSelect()
        {
            // An unrecognised selection keeps English.txt and leaves the menu weights as they
            // were.
            string langFile = Globals.INSTALL_PATH + "Languages\\English.txt";
            
            if (Globals.LANGUAGE_SELECTION == "ENGLISH")
            {
                langFile = Globals.INSTALL_PATH + "Languages\\English.txt";

                EnglishMenuItem.FontWeight = FontWeights.Bold;
                PortugueseMenuItem.FontWeight = FontWeights.Normal;
                SpanishMenuItem.FontWeight = FontWeights.Normal;
                ChineseMenuItem.FontWeight = FontWeights.Normal;

            }
            else if (Globals.LANGUAGE_SELECTION == "PORTUGUESE")
            {
                langFile = Globals.INSTALL_PATH + "Languages\\Portuguese.txt";

                EnglishMenuItem.FontWeight = FontWeights.Normal;
                PortugueseMenuItem.FontWeight = FontWeights.Bold;
                SpanishMenuItem.FontWeight = FontWeights.Normal;
                ChineseMenuItem.FontWeight = FontWeights.Normal;

            }
            else if (Globals.LANGUAGE_SELECTION == "SPANISH")
            {
                langFile = Globals.INSTALL_PATH + "Languages\\Spanish.txt";

                EnglishMenuItem.FontWeight = FontWeights.Normal;
                PortugueseMenuItem.FontWeight = FontWeights.Normal;
                SpanishMenuItem.FontWeight = FontWeights.Bold;
                ChineseMenuItem.FontWeight = FontWeights.Normal;
            }
            else if (Globals.LANGUAGE_SELECTION == "CHINESE")
            {
                langFile = Globals.INSTALL_PATH + "Languages\\Chinese.txt";

                EnglishMenuItem.FontWeight = FontWeights.Normal;
                PortugueseMenuItem.FontWeight = FontWeights.Normal;
                SpanishMenuItem.FontWeight = FontWeights.Normal;
                ChineseMenuItem.FontWeight = FontWeights.Bold;
            }

            // Writing the selection back keeps Default.txt in step with menu choices, which
            // MenuItem_Click makes through this method.
            StreamWriter writer = new StreamWriter(Globals.INSTALL_PATH + "Languages\\Default.txt");
            writer.WriteLine(Globals.LANGUAGE_SELECTION);
            writer.Dispose();
            writer.Close();

            // Clearing first is needed because Add throws on a key that already exists from the
            // previous language.
            Globals.LANGUAGE_TABLE.Clear();

            string line;
            StreamReader file = new StreamReader(langFile, Encoding.Default);
            while ((line = file.ReadLine()) != null)
            {
                // Each line is "number|text"; "12|text" stores key 12. A line without '|', a
                // non-numeric key or a repeated key throws out of this method.
                string[] tokens = line.Split('|');
                Globals.LANGUAGE_TABLE.Add(Convert.ToInt32(tokens[0]), tokens[1]);
            }
            file.Close();
        }
        /// <summary>
        /// Applies the current LANGUAGE_TABLE to every label, header and tooltip of the window and
        /// to the shared grid columns.
        /// </summary>
        private void SetMainWindowLanguage()
        {
            SelectLanguageMenuItem.Header = Globals.LANGUAGE_TABLE[0];
            AboutMenuItem.Header = Globals.LANGUAGE_TABLE[1];
            Compatibility.Header = Globals.LANGUAGE_TABLE[85];

            DiscoveryTab.Header = Globals.LANGUAGE_TABLE[2];
            MulticastTab.Header = Globals.LANGUAGE_TABLE[3];
            // The up arrow marks device type ascending as the shown sort; MenuItem_Click later
            // calls UpdateColumnHeaders to put the arrow on the column actually in use.
            Globals.COL00_DEVICETYPE.Header = Globals.LANGUAGE_TABLE[4] + " ▲";
            Globals.COL01_SERIALNUMBER.Header = Globals.LANGUAGE_TABLE[5];
            Globals.COL02_IPADDRESS.Header = Globals.LANGUAGE_TABLE[6];
            Globals.COL03_SERVERCONFIG.Header = Globals.LANGUAGE_TABLE[7];
            Globals.COL04_STATUS.Header = Globals.LANGUAGE_TABLE[8];
            Globals.COL05_DEVICEID.Header = Globals.LANGUAGE_TABLE[9];
            Globals.COL11_ENCRYPTION.Header = Globals.LANGUAGE_TABLE[48];

            NextTransmissionLabel.Content = Globals.LANGUAGE_TABLE[14];
            // The count comes from devicesTable, so it includes devices hidden by the search
            // filter.
            NumDevicesLabel.Content = Globals.LANGUAGE_TABLE[17] + " " + devicesTable.Count;

            McastGroupBox.Header = Globals.LANGUAGE_TABLE[18];
            McastIpAddressLabel.Content = Globals.LANGUAGE_TABLE[19];
            McastPortLabel.Content = Globals.LANGUAGE_TABLE[20];
            McastGroupDescriptionTextBox.Text = Globals.LANGUAGE_TABLE[21];
            McastLoopBackTestButton.Content = Globals.LANGUAGE_TABLE[22];

            TransmissionFreqGroupBox.Header = Globals.LANGUAGE_TABLE[26];
            AutoRefreshTransRateLabel.Content = Globals.LANGUAGE_TABLE[27];
            // Always sets the plural seconds text; MenuItem_Click calls RefreshRateChanged
            // afterwards to pick the right unit and number.
            SecMinFreqLabel.Content = Globals.LANGUAGE_TABLE[29];
            secs.Content = Globals.LANGUAGE_TABLE[29];
            mins.Content = Globals.LANGUAGE_TABLE[31];
            SetToDefaultButton.Content = Globals.LANGUAGE_TABLE[32];
            TimeUnitLabel.Content = Globals.LANGUAGE_TABLE[90] + "  ";

            SearchBarLabel.Content = Globals.LANGUAGE_TABLE[109];
            SearchMatchesLabel.Content = Globals.LANGUAGE_TABLE[110];

            NicSelectionGroupbox.Header = Globals.LANGUAGE_TABLE[113];
            CurrentNicLabel.Content = Globals.LANGUAGE_TABLE[114];
            // On is disabled only while discovery runs, so the adapter-locked message is shown
            // only then.
            if (!OnButton.IsEnabled) NicMessageLabel.Content = Globals.LANGUAGE_TABLE[115];
            SelectNicButton.Content = Globals.LANGUAGE_TABLE[116];
            CloseButton.Content = Globals.LANGUAGE_TABLE[128];
            SaveAsDefaultNicButton.Content = Globals.LANGUAGE_TABLE[129];

            Globals.COL0_NICNAME.Header = Globals.LANGUAGE_TABLE[131];
            Globals.COL1_NICIP.Header = Globals.LANGUAGE_TABLE[6];

            OnButton.ToolTip = Globals.LANGUAGE_TABLE[10];
            OffButton.ToolTip = Globals.LANGUAGE_TABLE[11];
            RefreshButton.ToolTip = Globals.LANGUAGE_TABLE[12];
            ConfigureButton.ToolTip = Globals.LANGUAGE_TABLE[13];
            DirectIpButton.ToolTip = Globals.LANGUAGE_TABLE[149];
        }
        /// <summary>
        /// Rebuilds the device list after a language change, swapping the old placeholder server
        /// text for the new language's text.
        /// </summary>
        private void SetListviewLanguage(string oldPlaceholder)
        {
            // The match count restarts at zero because addDevicesListView adds one for each shown
            // device while a search word is set.
            ClearDevicesListView();
            MatchesFoundLabel.Content = "0";

            // Locked against the packet processor's Add and the sender's Clear
            lock (MainWindow.devicesTable)
            foreach (KeyValuePair<string, Device> entry in MainWindow.devicesTable)
            {   //     key         Device
                // Only the old language's placeholder (entry 132) is replaced; an FQDN stays.
                if (entry.Value.serverConfig == oldPlaceholder)
                    entry.Value.serverConfig = Globals.LANGUAGE_TABLE[132];

                addDevicesListView(entry.Value);
            }
        }
        /// <summary>
        /// Defines the device and adapter grid columns; each binding path names a Device or Nic
        /// member and must match it exactly.
        /// </summary>
        private void SetUpColumns()
        {
            // The five zero-width columns come first and stay invisible, holding extra device
            // fields without showing them.
            Globals.COL06_PHYSICALADDRESS.Header = "Physical Address";
            Globals.COL06_PHYSICALADDRESS.Width = 0;
            Globals.COL06_PHYSICALADDRESS.DisplayMemberBinding = new System.Windows.Data.Binding("phyAddr");
            Globals.DEVICES_GRIDVIEW.Columns.Add(Globals.COL06_PHYSICALADDRESS);

            Globals.COL07_LOGICALNAME.Header = "Logical Name";
            Globals.COL07_LOGICALNAME.Width = 0;
            Globals.COL07_LOGICALNAME.DisplayMemberBinding = new System.Windows.Data.Binding("logName");
            Globals.DEVICES_GRIDVIEW.Columns.Add(Globals.COL07_LOGICALNAME);

            Globals.COL08_LOCATION.Header = "Location";
            Globals.COL08_LOCATION.Width = 0;
            Globals.COL08_LOCATION.DisplayMemberBinding = new System.Windows.Data.Binding("location");
            Globals.DEVICES_GRIDVIEW.Columns.Add(Globals.COL08_LOCATION);

            Globals.COL09_TIMEZONE.Header = "Timezone";
            Globals.COL09_TIMEZONE.Width = 0;
            Globals.COL09_TIMEZONE.DisplayMemberBinding = new System.Windows.Data.Binding("timezone");
            Globals.DEVICES_GRIDVIEW.Columns.Add(Globals.COL09_TIMEZONE);

            Globals.COL10_KERNEL.Header = "Kernel";
            Globals.COL10_KERNEL.Width = 0;
            Globals.COL10_KERNEL.DisplayMemberBinding = new System.Windows.Data.Binding("kernel");
            Globals.DEVICES_GRIDVIEW.Columns.Add(Globals.COL10_KERNEL);

            // English headers here are placeholders; SetMainWindowLanguage replaces them with
            // translated text right after startup.
            Globals.COL00_DEVICETYPE.Header = "Device Type";
            Globals.COL00_DEVICETYPE.Width = 240;
            Globals.COL00_DEVICETYPE.DisplayMemberBinding = new System.Windows.Data.Binding("deviceType");
            Globals.DEVICES_GRIDVIEW.Columns.Add(Globals.COL00_DEVICETYPE);

            Globals.COL01_SERIALNUMBER.Header = "Serial Number";
            Globals.COL01_SERIALNUMBER.Width = 130;
            Globals.COL01_SERIALNUMBER.DisplayMemberBinding = new System.Windows.Data.Binding("serialNo");
            Globals.DEVICES_GRIDVIEW.Columns.Add(Globals.COL01_SERIALNUMBER);

            Globals.COL02_IPADDRESS.Header = "IP Address";
            Globals.COL02_IPADDRESS.Width = 170;
            Globals.COL02_IPADDRESS.DisplayMemberBinding = new System.Windows.Data.Binding("ipAddress");
            Globals.DEVICES_GRIDVIEW.Columns.Add(Globals.COL02_IPADDRESS);

            Globals.COL03_SERVERCONFIG.Header = "Server Configuration";
            Globals.COL03_SERVERCONFIG.Width = 170;
            Globals.COL03_SERVERCONFIG.DisplayMemberBinding = new System.Windows.Data.Binding("serverConfig");
            Globals.DEVICES_GRIDVIEW.Columns.Add(Globals.COL03_SERVERCONFIG);

            Globals.COL05_DEVICEID.Header = "MAC Address";
            Globals.COL05_DEVICEID.Width = 170;
            Globals.COL05_DEVICEID.DisplayMemberBinding = new System.Windows.Data.Binding("deviceId");
            Globals.DEVICES_GRIDVIEW.Columns.Add(Globals.COL05_DEVICEID);

            // COL11 and COL04 get headers and bindings but are not added to DEVICES_GRIDVIEW here.
            Globals.COL11_ENCRYPTION.Header = "Encryption";
            Globals.COL11_ENCRYPTION.Width = 100;
            Globals.COL11_ENCRYPTION.DisplayMemberBinding = new System.Windows.Data.Binding("encrypted");

            Globals.COL04_STATUS.Header = "Last Refresh";
            Globals.COL04_STATUS.Width = 140;
            Globals.COL04_STATUS.DisplayMemberBinding = new System.Windows.Data.Binding("status");

            // The grid view is attached only after its columns are added.
            DevicesListView.View = Globals.DEVICES_GRIDVIEW;


            Globals.COL0_NICNAME.Header = "Network Interface Card";
            Globals.COL0_NICNAME.Width = 230;
            Globals.COL0_NICNAME.DisplayMemberBinding = new System.Windows.Data.Binding("nicName");
            Globals.NICS_GRIDVIEW.Columns.Add(Globals.COL0_NICNAME);

            Globals.COL1_NICIP.Header = "IP Address";
            Globals.COL1_NICIP.Width = 103;
            Globals.COL1_NICIP.DisplayMemberBinding = new System.Windows.Data.Binding("nicIp");
            Globals.NICS_GRIDVIEW.Columns.Add(Globals.COL1_NICIP);

            NicsListView.View = Globals.NICS_GRIDVIEW;
        }
        /// <summary>
        /// Handles one received string: the loopback echo is recognised before any XML parsing,
        /// otherwise header fields are read and discovery replies are passed on to CMD_01_R.
        /// </summary>
        private void XmlParser(String xmlString)
        {
            try
            {
                String cmd, flag, encryption, boardType, phys;

                XmlReader xReader = XmlReader.Create(new StringReader(xmlString));
                try
                {
                    // HACK: Placed this here in order to avoid the need to create yet
                    //       another socket to receive the loopback test reply. Also used
                    //       to determine whether local machine is connected to LAN.
                    if (xmlString == Globals.LOCALIPADDRESS + "LOOPBACKTEST")
                        LoopbackTextBox.Dispatcher.Invoke(new StringCallback(this.UpdateLoopbackTextBox),
                            Globals.LANGUAGE_TABLE[24] + " " + string.Format("{0:h:mm:ss tt}", DateTime.Now));
                    else
                    {
                        // After ReadElementContentAsString the reader sits on the next sibling, so
                        // the following reads take FLAG, ENCRYPTION and the board type in document
                        // order.
                        try { xReader.ReadToFollowing("CMD"); }
                        catch { }
                        try { cmd = xReader.ReadElementContentAsString(); }
                        catch { cmd = "N/A"; }
                        // On an element without attributes MoveToNextAttribute returns false and
                        // the reader does not move.
                        try { xReader.MoveToNextAttribute(); }
                        catch { }
                        try { flag = xReader.ReadElementContentAsString(); }
                        catch { flag = "N/A"; }
                        try { xReader.MoveToNextAttribute(); }
                        catch { }
                        try { encryption = xReader.ReadElementContentAsString(); }
                        catch { encryption = "NO"; }
                        try { xReader.MoveToNextAttribute(); }
                        catch { }

                        // The board type is the element that follows ENCRYPTION, the fourth
                        // element after CMD.
                        try { boardType = xReader.ReadElementContentAsString(); }
                        catch { boardType = "VBB"; }

                        try { xReader.ReadToFollowing("PHY"); }
                        catch { }
                        try { phys = xReader.ReadElementContentAsString(); }
                        catch { phys = "N/A"; }

                        // Any ENCRYPTION text other than "NO" counts as encrypted; that same text
                        // is also passed on as the password argument.
                        bool encrypt = encryption != "NO";

                        // Queries with flag Q, including this program's own query when it is
                        // received back, are ignored, and replies are dropped while Off has set
                        // _pauseListview.
                        if (cmd == "01" && flag == "R" && !_pauseListview)
                            CMD_01_R(xmlString, phys, encrypt, encryption, boardType);
                    }
                }
                finally
                {
                    if (xReader != null)
                        xReader.Dispose();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Reads the device fields from a discovery reply, stores a new Device under its physical
        /// address or updates the stored one in place, and shows the change in the list view.
        /// </summary>
        private void CMD_01_R(String xml, String phyAddr, bool encrypt, String pwd, String hdrBoardType)
        {
            //<!--------------------------LAYOUT OF THIS METHOD-------------------------->
            // 1. Parses XML and save each piece in a respective variable
            // 2. Saves device into a TABLE
            //          a. Checks whether its already in the table
            //          b. If the device isn't in the table:      add it
            //          c. If the device is already in the table: update it
            // 3. Add device to UI
            //<!------------------------------------------------------------------------>

            //<--- PART 1 --->
            XmlReader xReader;
            String prodId, deviceType, prodInfo, logName, serialNum, location, timeZone, ipAddr;
            String method, methodInfo, altSrvConfig, srvConfig, methodExtra, kernel;

            int phyIndex = 0;
            int macIndex = 0;
            // The template has six two-character slots separated by dashes, 17 characters in all.
            System.Text.StringBuilder mac = new System.Text.StringBuilder("  -  -  -  -  -  ");
            // Copies two hex characters per slot and skips each dash: "001122334455" becomes
            // "00-11-22-33-44-55". A physical address shorter than 12 characters, such as the
            // "N/A" fallback, throws here and XmlParser drops the packet.
            for (int j = 0; j < 6; j++)
            {
                for (int i = 0; i < 2; i++)
                    mac[macIndex++] = phyAddr[phyIndex++];

                macIndex++; // over jump cause I have a dash
            }

            xReader = XmlReader.Create(new StringReader(xml));
            try
            {
                // Each anchor element is found with ReadToFollowing and its next siblings are read
                // in order; any element that cannot be read becomes "N/A".
                xReader.ReadToFollowing("PROD-ID"); try { prodId = xReader.ReadElementContentAsString(); } catch { prodId = "N/A"; }
                xReader.MoveToNextAttribute(); try { deviceType = xReader.ReadElementContentAsString(); } catch { deviceType = "N/A"; }
                xReader.MoveToNextAttribute(); try { prodInfo = xReader.ReadElementContentAsString(); } catch { prodInfo = "N/A"; }
                xReader.MoveToNextAttribute(); try { logName = xReader.ReadElementContentAsString(); } catch { logName = "N/A"; }
                xReader.MoveToNextAttribute(); try { serialNum = xReader.ReadElementContentAsString(); } catch { serialNum = "N/A"; }
                xReader.ReadToFollowing("LOCATION"); try { location = xReader.ReadElementContentAsString(); } catch { location = "N/A"; }
                xReader.MoveToNextAttribute(); try { timeZone = xReader.ReadElementContentAsString(); } catch { timeZone = "N/A"; }
                xReader.MoveToNextAttribute(); try { ipAddr = xReader.ReadElementContentAsString(); } catch { ipAddr = "N/A"; }
                xReader.ReadToFollowing("METH"); try { method = xReader.ReadElementContentAsString(); } catch { method = "N/A"; }
                xReader.MoveToNextAttribute(); try { methodInfo = xReader.ReadElementContentAsString(); } catch { methodInfo = "N/A"; }
                xReader.MoveToNextAttribute(); try { altSrvConfig = xReader.ReadElementContentAsString(); } catch { altSrvConfig = "N/A"; }
                xReader.MoveToNextAttribute(); try { srvConfig = xReader.ReadElementContentAsString(); } catch { srvConfig = "N/A"; }
                xReader.MoveToNextAttribute(); try { methodExtra = xReader.ReadElementContentAsString(); } catch { methodExtra = "N/A"; }
                xReader.ReadToFollowing("KERN"); try { kernel = xReader.ReadElementContentAsString(); } catch { kernel = "N/A"; }
            }
            finally
            {
                if (xReader != null)
                    xReader.Dispose();
            }

            // An empty primary configuration falls back to the alternate one, and then to the
            // translated placeholder. SetListviewLanguage later recognises that placeholder by its
            // text.
            if (srvConfig == "")
            {
                if (altSrvConfig != "") srvConfig = altSrvConfig;
                else srvConfig = Globals.LANGUAGE_TABLE[132];
            }

            //<--- PART 2 --->
            if (!devicesTable.ContainsKey(phyAddr))
            {
                // Only the add is locked; the status gets ten leading spaces and a time such as
                // "3:05:09 PM", and the Device object is shared between the table and the list
                // view.
                lock (devicesTable) devicesTable.Add(phyAddr, new Device { deviceType = deviceType, serialNo = serialNum, ipAddress = ipAddr, serverConfig = srvConfig, deviceId = mac.ToString(), status = "          " + DateTime.Now.ToString("h:mm:ss tt"), phyAddr = phyAddr, logName = logName, location = location, timezone = timeZone, kernel = kernel, encrypted = encrypt, password = pwd, boardType = hdrBoardType });
                // ^^^^^^^^^^^     Key        Full device                                                                                                            
                
                DevicesListView.Dispatcher.Invoke(new DeviceCallback(this.addDevicesListView),
                    devicesTable[phyAddr]);
            }
            else if (devicesTable.ContainsKey(phyAddr))
            {   //                             key
                // Updates the shared Device in place; encrypted, password and boardType keep the
                // values from the first reply.
                devicesTable[phyAddr].deviceType = deviceType;
                devicesTable[phyAddr].serialNo = serialNum;
                devicesTable[phyAddr].ipAddress = ipAddr;
                devicesTable[phyAddr].serverConfig = srvConfig;
                devicesTable[phyAddr].status = "          " + DateTime.Now.ToString("h:mm:ss tt");
                devicesTable[phyAddr].deviceId = mac.ToString();
                devicesTable[phyAddr].logName = logName;
                devicesTable[phyAddr].location = location;
                devicesTable[phyAddr].timezone = timeZone;
                devicesTable[phyAddr].kernel = kernel;

                // The row is re-inserted at the same index so the list view reads the changed
                // fields again.
                DevicesListView.Dispatcher.Invoke(new StringCallback(UpdateDeviceInListView), phyAddr);
            }
        }
        /// <summary>
        /// Sends the discovery query, then counts down in 10 ms ticks until the next send, keeping
        /// the countdown label current and reacting to refresh, pause and stop flags.
        /// </summary>
        private void SenderCMD01Q()
        {
            //NOTE: SEND OUT THE CMD_01_Q BASED ON THIS THREAD's INTERVAL SETTING
            Globals.LogTimestamp("MainWindow->SenderCMD01Q() started");

            // HACK: Need to wait for the listener to start properly first
            while (!_listenerReady) System.Threading.Thread.Sleep(100);

            // After Off the loop stays alive and waits; it ends only when a stop flag and
            // _listenerReady are both cleared by OnClosed.
            while (!_stopSending)
            {
                // This is a patch for the "exception: socket closed"
                if (!_listenerReady)
                {
                    break;
                }

                // This is for not having to wait 1 second to update once user drags cursor. Also for rendering upon load
                TransmissionSlider.Dispatcher.Invoke(new VoidCallback(this.UpdateTransmissionValue));

                Globals.SendMessage(Globals.CMD_01_Q);

                // Increment. DO NOT Decrement.
                _intTns++;

                // Update transaction number accordingly ( i.e. 00000001 --> 00000002 )
                _strTns = Globals.UpdateTns(_intTns);

                // Enable refresh button
                RefreshButton.Dispatcher.Invoke(new VoidCallback(this.EnableRefreshButton));

                // One tick is about 10 ms, so 30 seconds gives 3000 ticks; counting down to 0
                // inclusive plus the extra 900 ms on the first tick makes a cycle a little over
                // 30.9 seconds.
                int autoRefresh = _autoRefreshDuration * 100;

                for (; autoRefresh >= 0; autoRefresh--)
                {
                    // NOTE: This is going to force code to loop here... even when idling... and therefore... not really shut off the server... for it doesnt continue to send.
                    while (_idleMode) Thread.Sleep(250);

                    // No transmissions when switching languages
                    while (_pauseListview) Thread.Sleep(250);

                    if (_stopListening)
                    {
                        break;
                    }

                    // A refresh empties devicesTable and the list, restarts the counter and breaks
                    // out so the outer loop sends a new query straight away.
                    if (_manualRefresh)
                    {
                        // When refreshing... Turn off refresh button, clear, reset interval... resume
                        RefreshButton.Dispatcher.Invoke(new VoidCallback(this.DisableRefreshButton));

                        //Clear both the table and the list
                        lock (devicesTable) devicesTable.Clear();
                        _intTns = 1;
                        _strTns = Globals.UpdateTns(_intTns);
                        DevicesListView.Dispatcher.Invoke(new VoidCallback(ClearDevicesListView));

                        _manualRefresh = false;
                        break; // Resume...
                    }

                    try
                    {
                        // The label is updated every tenth tick, about ten times a second. With
                        // 12500 ticks left, 125 whole seconds show as entry 15, 2, entry 31, 5,
                        // entry 29.
                        if (autoRefresh % 10 == 0)
                        {
                            // 0 whole seconds shows entry 16, 1 second uses the singular entry 28,
                            // under 60 shows seconds only, 60–119 uses the singular minute entry
                            // 30, and longer uses entry 31 with the remaining seconds.
                            if (autoRefresh / 100 == 0) NextTransmissionLabel.Dispatcher.Invoke(new StringCallback(this.UpdateNextTransmissionLabel), Globals.LANGUAGE_TABLE[16]);
                            else if (autoRefresh / 100 == 1) NextTransmissionLabel.Dispatcher.Invoke(new StringCallback(this.UpdateNextTransmissionLabel), Globals.LANGUAGE_TABLE[15] + " " + (autoRefresh / 100) + " " + Globals.LANGUAGE_TABLE[28]);
                            else if (autoRefresh / 100 < 60) NextTransmissionLabel.Dispatcher.Invoke(new StringCallback(this.UpdateNextTransmissionLabel), Globals.LANGUAGE_TABLE[15] + " " + (autoRefresh / 100) + " " + Globals.LANGUAGE_TABLE[29]);
                            else if (autoRefresh / 100 >= 60 && autoRefresh / 100 < 120) NextTransmissionLabel.Dispatcher.Invoke(new StringCallback(this.UpdateNextTransmissionLabel), Globals.LANGUAGE_TABLE[15] + " " + ((autoRefresh / 100) / 60) + " " + Globals.LANGUAGE_TABLE[30] + " " + ((autoRefresh / 100) % 60) + " " + Globals.LANGUAGE_TABLE[29]);
                            else NextTransmissionLabel.Dispatcher.Invoke(new StringCallback(this.UpdateNextTransmissionLabel), Globals.LANGUAGE_TABLE[15] + " " + ((autoRefresh / 100) / 60) + " " + Globals.LANGUAGE_TABLE[31] + " " + ((autoRefresh / 100) % 60) + " " + Globals.LANGUAGE_TABLE[29]);
                        }
                    }
                    catch
                    {
                    }

                    Thread.Sleep(10);

                    // Only the first tick of each countdown sleeps an extra 900 ms.
                    if (autoRefresh == (_autoRefreshDuration * 100)) Thread.Sleep(900);
                }

                // Off pressed at the end of a cycle: wait here for On, or for the window to close
                while (_stopSending && _listenerReady) Thread.Sleep(250);
            }

            // Puts back the idle label text, the same entry Off shows.
            NextTransmissionLabel.Dispatcher.Invoke(new StringCallback(this.UpdateNextTransmissionLabel), Globals.LANGUAGE_TABLE[14]);
            Globals.LogTimestamp("MainWindow->SenderCMD01Q() ended");
        }
        /// <summary>
        /// Blocks on the shared UDP client and queues every received payload as text for
        /// PacketProcessor.
        /// </summary>
        private void Listener()
        {
            // NOTE: LISTENER SIMPLY ENQUEUES INCOMING PACKETS

            Globals.LogTimestamp("MainWindow->Listener() started");

            while (_enqueuePackets)
            {
                // Wait while a device is being configured directly
                while (_pauseCMD01Qrefresh) Thread.Sleep(200);

                try
                {
                    // Channels packet (BLOCKING)
                    string receiveString = Encoding.Unicode.GetString(Globals.UDPCLIENT.Receive(ref Globals.RECEIVEREP));
                    Globals.PACKETQUEUE.Enqueue(receiveString);
                }
                catch
                {
                    
                }
            }// Outer while


            Globals.LogTimestamp("MainWindow->Listener() ended");

        }
        /// <summary>
        /// Polls the packet queue every 10 ms, parses one packet per pass and refreshes the device
        /// count; it runs until OnClosed sets _stopListening.
        /// </summary>
        private void PacketProcessor()
        {
            // NOTE: PACKETPROCESSOR DEQUEUES PACKETS

            Globals.LogTimestamp("MainWindow->PacketProcessor() started");

            // Setting this releases SenderCMD01Q from its startup wait.
            _listenerReady = true;

            while (!_stopListening)
            {
                // If the packet queue is not empty
                if (Globals.PACKETQUEUE.Count > 0)
                {
                    // Then try to process packet XML

                    try
                    {
                        // Remove from queue and process the XML
                        XmlParser(Globals.PACKETQUEUE.Dequeue());

                        // Update number of devices in  the list
                        NumDevicesLabel.Dispatcher.Invoke(new VoidCallback(this.updateNumDevicesLabel));
                    }
                    catch
                    {

                    }
                }

                // Each pass handles at most one packet, so a backlog drains at no more than about
                // one packet per 10 ms.
                Thread.Sleep(10);

                // Dont take anything from the queue while configuring a device.
                while (_idleMode) Thread.Sleep(250);
            }

            Globals.LogTimestamp("MainWindow->PacketProcessor() ended");
        }
        //=======================================================================
        private void SetDevicesListViewSelectedIndex(int index)
        {
            DevicesListView.SelectedIndex = index;
        }
        //=========================================================================
        private void ScrollIntoViewDevicesListView(Device dev)
        {
            DevicesListView.ScrollIntoView(dev);
        }
        //=========================================================================
        private void UpdateLoopbackTextBox(String str)
        {
            LoopbackTextBox.Text = str;
            LoopbackTextBox.Foreground = new SolidColorBrush(Colors.Green);
        }
        //=========================================================================
        private int GetInsertionIndex(Device dev)
        {
            // CHECK FOR SPECIAL CASES. IF SO, INSERT AND RETURN.
            if (devicesTable.Count == 0)
            {
                // Because list is empty and there are no items, just FIRST add. 
                // No need to insert in order because there is only one item.
                return 0;
            }

            string ourDev;
            string listviewDev;
            foreach (Device listviewList in DevicesListView.Items)
            {
                // NOTE: 
                // listviewList is the Device of a device currently in the listview. 
                // listviewDev is the String sort-by attribute below.

                // LUMPED SORTING
                ourDev = dev.deviceType;
                listviewDev = listviewList.deviceType;

                // SPECIFIC SORT. NOT LUMPED
                switch (Globals.SORT_TYPE)
                {
                    case "DEVICE_TYPE":
                        ourDev = dev.deviceType;
                        listviewDev = listviewList.deviceType;
                        break;
                    case "SERIAL_NUMBER":
                        ourDev = dev.serialNo;
                        listviewDev = listviewList.serialNo;
                        break;
                    case "IP_ADDRESS":
                        ourDev = dev.ipAddress;
                        listviewDev = listviewList.ipAddress;
                        break;
                    case "SERVER_CONFIGURATION":
                        ourDev = dev.serverConfig;
                        listviewDev = listviewList.serverConfig;
                        break;
                    case "STATUS":
                        ourDev = dev.status;
                        listviewDev = listviewList.status;
                        break;
                    case "MAC_ADDRESS":
                        ourDev = dev.phyAddr;
                        listviewDev = listviewList.phyAddr;
                        break;
                    case "ENCRYPTION":
                        ourDev = dev.encrypted.ToString();
                        listviewDev = listviewList.encrypted.ToString();
                        break;
                }
                // SORTING LOOP
                if (_sortAscending)
                {
                    // Ascending by serial number with rows "A1" and "C3", a new "B2" is greater
                    // than "A1" and less than "C3", so it goes at index 1.
                    if (ourDev.CompareTo(listviewDev) <= 0)
                    {
                        return DevicesListView.Items.IndexOf(listviewList);
                    }
                }
                else
                {
                    if (ourDev.CompareTo(listviewDev) > 0)
                    {
                        return DevicesListView.Items.IndexOf(listviewList);
                    }
                }
            }// outer foreach()
            // No row qualifies, so the caller appends the device at the end.
            return -1;
        }
        //========================================================================= 
        // USED TO QUICKLY INSERT A DEVICE INTO THE LISTBOX SORTED BY THE CURRENT SORT TYPE
        private void addDevicesListView(Device dev)
        {
            // Only add the device if it matches the search bar word
            if (FindWordInDevice(dev))
            {
                int newIndexToInsert = GetInsertionIndex(dev);

                // if index was not found, insert it to the back.
                if (newIndexToInsert == -1)
                {
                    DevicesListView.Items.Add(dev);
                }
                else // else, at the found index
                {
                    DevicesListView.Items.Insert(newIndexToInsert, dev);
                }

                // NOTE: Added because we have to activate the matchesFound when new device comes in, not just when the searchbar changes.
                if (SearchBarTextBox.Text.Length > 0)
                    MatchesFoundLabel.Content = (int.Parse(MatchesFoundLabel.Content.ToString()) + 1).ToString();
            }

        }
        //========================================================================= 
        private void removeDevicesListview(Device dev)
        {

            try
            {
                DevicesListView.Items.Remove(dev);
            }
            catch
            {
                return;
            }
        }
        //========================================================================= 
        private void removeDevicesTable(string key)
        {
            // Removes only the table entry; the list view row is a separate call.
            devicesTable.Remove(key);
        }
        //============================================================================
        private void updateText(String message)
        {
            testBox.AppendText(message + "\n");
        }
        //============================================================================
        private void UpdateTransmissionValue()
        {
            // Index 0 means seconds and index 1 minutes: a slider value of 5 in minutes gives 300
            // seconds, which SenderCMD01Q turns into 30000 ticks.
            if (SecMinComboBox.SelectedIndex == 0)
                _autoRefreshDuration = Convert.ToInt32(TransmissionSlider.Value);
            else if (SecMinComboBox.SelectedIndex == 1)
                _autoRefreshDuration = 60 * Convert.ToInt32(TransmissionSlider.Value);
        }
        //============================================================================
        private void ClearDevicesListView()
        {
            DevicesListView.Items.Clear();
        }
        //============================================================================
        private void UpdateDeviceInListView(string phyAddr)
        {
            foreach (Device d in DevicesListView.Items)
            {
                if (d.phyAddr == phyAddr)
                {
                    bool restoreUserSelectedDevice = false;
                    if (userSelectedDevice == d) restoreUserSelectedDevice = true;

                    int index = DevicesListView.Items.IndexOf(d);

                    DevicesListView.Items.Remove(d);
                    DevicesListView.Items.Insert(index, d);

                    if (restoreUserSelectedDevice) DevicesListView.SelectedIndex = index;

                    break;
                }
            }
        }
        //============================================================================
        private void UpdateNextTransmissionLabel(String msg)
        {
            NextTransmissionLabel.Content = msg;
        }
        //============================================================================
        private void updateNumDevicesLabel()
        {
            NumDevicesLabel.Content = Globals.LANGUAGE_TABLE[17] + " " + devicesTable.Count;
        }
        //============================================================================
        private void DisableRefreshButton()  
        {
            UpdateButton(RefreshButton, RefreshButton_logo, false);
        }
        //============================================================================
        private void EnableRefreshButton() 
        {
            UpdateButton(RefreshButton, RefreshButton_logo, true);
        }
        //============================================================================
        private String getOctet(String address, int index)
        {
            String[] tokens = address.Split('.');
            switch (index)
            {
                case 1:
                    return tokens[0];
                case 2:
                    return tokens[1];
                case 3:
                    return tokens[2];
                case 4:
                    return tokens[3];
                default:    
                    return "";
            }
        }
        //============================================================================
        private void ErrorMessageWindow()
        {
            // Shown when the socket cannot be bound or cannot join the group; the red label marks
            // discovery as not running.
            MulticastTab.Focus();
            NextTransmissionLabel.Foreground = new SolidColorBrush(Colors.Red);

            UdpClientClash udpClash = new UdpClientClash();
            udpClash.Owner = this;
            udpClash.ShowDialog();
        }
        //============================================================================
        private void DisableDevCfgButton()  
        {
            UpdateButton(ConfigureButton, ConfigureButton_logo, false);
        }
        //============================================================================
        private void OpenDeviceConfiguration()
        {

            // Sleep a little while to catch up
            System.Threading.Thread.Sleep(100);

            Device d;
            // Client socket mode uses the device from the direct-IP dialog and pauses the group
            // listener.
            if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                _pauseCMD01Qrefresh = true;
                d = ClientGlobals.CLIENT_DEVICE;
            }
            else
            {
                d = (Device)DevicesListView.SelectedItem;
                if (d == null)
                {
                    // Nothing selected: ask for a device
                    ReselectDevice message = new ReselectDevice(1);
                    message.Owner = this;
                    message.ShowDialog();
                    return;
                }
            }

            bool isNORDevice = false;
            string[] tokens;
            try
            {
                // A serial whose part after the first dash is an even number marks the device:
                // "X-12" gives true, "X-7" false, and no dash or a non-numeric part gives false.
                tokens = d.serialNo.Split('-');
                if (tokens.Length > 1)
                    if (int.Parse(tokens[1]) % 2 == 0)
                        isNORDevice = true;
            }
            catch { }


            // _idleMode halts both PacketProcessor and the sender countdown for as long as the
            // modal dialog stays open; set before the dialog sends its first queries.
            _idleMode = true;

            // The current transaction counter is passed on to the dialog.
            DeviceConfiguration window = new DeviceConfiguration(d.serialNo, d.phyAddr, isNORDevice, _intTns, d.encrypted, d.password, d.boardType);           
            window.Owner = this;

            window.DeviceTypeTextbox.Text = d.deviceType;
            window.SerialNumberTextbox.Text = d.serialNo;
            window.LogicalNameTextbox.Text = d.logName;
            DevCfgGlobals.logName = d.logName;
            window.LocationTextbox.Text = d.location;
            DevCfgGlobals.location = d.location;
            window.TimeZoneTextbox.Text = d.timezone;
            DevCfgGlobals.devTimezone = d.timezone;

            // HACK: Get rid of \n in kernel inormation

            bool removeNews = true;

            // Removes every newline one at a time and restarts the scan after each removal:
            // "a\nb\n" becomes "ab". The shared Device is changed, and carriage returns stay.
            while (removeNews)
            {
                removeNews = false;

                for (int i = 0; i < d.kernel.Length; i++)
                {
                    if (d.kernel[i] == '\n')
                    {
                        d.kernel = d.kernel.Remove(i, 1);
                        removeNews = true;
                        break;
                    }
                }
            }
            window.FirmwareTextbox.Text = d.kernel;

            window.IpAddr1of4.Text = getOctet(d.ipAddress, 1);
            window.IpAddr2of4.Text = getOctet(d.ipAddress, 2);
            window.IpAddr3of4.Text = getOctet(d.ipAddress, 3);
            window.IpAddr4of4.Text = getOctet(d.ipAddress, 4);

            window.ShowDialog();
            // Cleared right after the modal dialog returns, letting PacketProcessor and the
            // countdown continue.
            _idleMode = false;

            // Replies of other devices kept while configuring go on to the main list
            try
            {
                foreach (string packet in Globals.AUTOREFRESHLIST) Globals.PACKETQUEUE.Enqueue(packet);
                Globals.AUTOREFRESHLIST.Clear();
            }
            catch { }

            // Cleared in both modes, so the listener resumes even after multicast configuration.
            _pauseCMD01Qrefresh = false;

        }
        //============================================================================   
        private string GetLocalIp()
        {

            IPHostEntry host;
            string localIP = "?";
            host = Dns.GetHostEntry(Dns.GetHostName());

            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    localIP = ip.ToString();
                }
            }
            return localIP;
        }
        //============================================================================
        private void RefreshRateChanged()
        {
            // Without a selected unit (index -1) the saved unit stays "MIN".
            string word = "MIN";   // Default value

            try
            {
                if (SecMinComboBox.SelectedIndex == 0)
                {
                    word = "SEC";

                    if (TransmissionSlider.Value == 1) SecMinFreqLabel.Content = Globals.LANGUAGE_TABLE[28];
                    else SecMinFreqLabel.Content = Globals.LANGUAGE_TABLE[29];

                }
                else if (SecMinComboBox.SelectedIndex == 1)
                {
                    if (TransmissionSlider.Value == 1) SecMinFreqLabel.Content = Globals.LANGUAGE_TABLE[30];
                    else SecMinFreqLabel.Content = Globals.LANGUAGE_TABLE[31];
                }


                StreamWriter writer = new StreamWriter(Globals.INSTALL_PATH + "Initializations\\RefreshRate.ini");
                writer.WriteLine(TransmissionSlider.Value.ToString() + "|" + word);
                writer.Close();

            }
            catch
            {

            }

        }
        //============================================================================

        protected override void OnClosed(EventArgs e)
        {
            Globals.LogTimestamp("MainWindow->OnClosed()");

            base.OnClosed(e);
            try
            {
                // Closing the client makes the Listener's blocking Receive fail, which lets that
                // thread see _enqueuePackets and exit.
                Globals.UDPCLIENT.DropMulticastGroup(Globals.MCASTADDR);
                Globals.UDPCLIENT.Close();
            }
            catch
            {

            }

            this._manualRefresh = false;
            this._sortAscending = true;
            // _stopListening ends PacketProcessor and any countdown, and _listenerReady false
            // releases the sender from its post-Off wait.
            this._stopListening = true;
            this._stopSending = true;
            this._listenerReady = false;
            this._idleMode = false;
            this._autoRefreshOn = false;
            this._pauseCMD01Qrefresh = false;
            this._enqueuePackets = false;

            // NOTE: Closes the tcp/ip sockets if open
            Globals.CloseTcpSocket();

            // Appends to the file SetupLogFiles truncated; each entry is removed only after it is
            // written.
            using (StreamWriter outputFile = new StreamWriter(Globals.INSTALL_PATH + "Logs\\" + Globals.LOGFILENAME, true))
            {
                while (Globals.LOGQUEUE.Count > 0)
                {
                    outputFile.WriteLine(Globals.LOGQUEUE.Peek());
                    Globals.LOGQUEUE.Dequeue();
                }
            }
            

            // When the main form is closed, allow program to exit.
            Application.Current.Shutdown();
        }
        //============================================================================
        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_stopSending)
            {
                ReselectDevice message = new ReselectDevice(2);
                message.Owner = this;
                message.ShowDialog();
            }
            else
            {
                Globals.COMM_TYPE = "MULTICAST";
                OpenDeviceConfiguration();
            }

        }
        //============================================================================
       
        public static Dictionary<string, Device> devicesTable = new Dictionary<string, Device>();

        #region USER DEFINED VARIABLES
        /// <summary>
        /// Keeps Listener receiving; set false only in OnClosed.
        /// </summary>
        private volatile bool _enqueuePackets;
        /// <summary>
        /// Ends PacketProcessor and the countdown; cleared by On and set again by OnClosed.
        /// </summary>
        private volatile bool _stopListening;
        /// <summary>
        /// Set by PacketProcessor, waited on by the sender, and used by OnButton_Click to choose
        /// between first start and resume.
        /// </summary>
        private volatile bool _listenerReady;
        /// <summary>
        /// Set by Off to pause sending; the threads keep running.
        /// </summary>
        private volatile bool _stopSending;
        /// <summary>
        /// Set during direct-IP configuration to stop Listener from reading.
        /// </summary>
        private volatile bool _pauseCMD01Qrefresh = false;
        /// <summary>
        /// Set by Refresh and consumed by the sender's next tick; while true the Configure button
        /// stays disabled.
        /// </summary>
        private volatile bool _manualRefresh;
        private volatile bool _sortAscending;
        /// <summary>
        /// Set by Off: replies are dropped in XmlParser and the countdown freezes.
        /// </summary>
        private volatile bool _pauseListview = false;
        /// <summary>
        /// Set while a configuration dialog is open; halts PacketProcessor and the countdown.
        /// </summary>
        private volatile bool _idleMode;
        /// <summary>
        /// Set true on the first successful On; the loopback test needs it.
        /// </summary>
        private volatile bool _autoRefreshOn;
        
        /// <summary>
        /// Becomes true once the socket is bound and joined; a later failing attempt then does not
        /// show the error window.
        /// </summary>
        private volatile bool _clientActive;

        /// <summary>
        /// Set by a left click on a row and used to restore the selection after a row is
        /// re-inserted or the list is re-sorted.
        /// </summary>
        private volatile Device userSelectedDevice = null; // Used when the mainlist refreshes and when the clicked on device is switched based on sorting
        /// <summary>
        /// Set by a left click on an adapter row.
        /// </summary>
        private volatile Nic userSelectedNic = null; // Used when the user clicks on a network interface card in the list


        /// <summary>
        /// Query transaction counter, incremented per send and reset to 1 by a refresh.
        /// </summary>
        private volatile int _intTns;
        /// <summary>
        /// Seconds between sends, refreshed from the slider at the top of each cycle.
        /// </summary>
        private volatile int _autoRefreshDuration;

        /// <summary>
        /// Adapters keyed by interface name, filled once by GetNics.
        /// </summary>
        public static Dictionary<string, Nic> nicsTable = new Dictionary<string, Nic>();

        private volatile string _strTns;

        #region THREAD INSTANTIATION

        /// <summary>
        /// The sender thread is held only in a local variable in OnButton_Click.
        /// </summary>
        private Thread _LISTENER;
        private Thread _PACKETPROCESSOR;
        
        #endregion
        #endregion
        /// <summary>
        /// Records which device a left click landed on by walking up the visual tree to the
        /// enclosing ListViewItem; a click outside any row leaves the previous record unchanged.
        /// </summary>
        private void DevicesListView_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while ((dep != null) && !(dep is ListViewItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null) return;

            userSelectedDevice = (Device)DevicesListView.ItemContainerGenerator.ItemFromContainer(dep);
        }

        /// <summary>
        /// Resets every sortable header to its plain translated text, then appends ▲ or ▼ to the
        /// column of the current SORT_TYPE; an unknown SORT_TYPE gets no arrow.
        /// </summary>
        private void UpdateColumnHeaders()
        {
            // First, set all columsn to normal text
            Globals.COL00_DEVICETYPE.Header = Globals.LANGUAGE_TABLE[4];
            Globals.COL01_SERIALNUMBER.Header = Globals.LANGUAGE_TABLE[5];
            Globals.COL02_IPADDRESS.Header = Globals.LANGUAGE_TABLE[6];
            Globals.COL03_SERVERCONFIG.Header = Globals.LANGUAGE_TABLE[7];
            Globals.COL04_STATUS.Header = Globals.LANGUAGE_TABLE[8];
            Globals.COL05_DEVICEID.Header = Globals.LANGUAGE_TABLE[9];
            Globals.COL11_ENCRYPTION.Header = Globals.LANGUAGE_TABLE[48];
            
            // Then, add the up down arrow according to the sorting type and way

            switch (Globals.SORT_TYPE)
            {
                case "DEVICE_TYPE":
                    if (_sortAscending) Globals.COL00_DEVICETYPE.Header += " ▲";
                    else Globals.COL00_DEVICETYPE.Header += " ▼";
                    break;
                case "SERIAL_NUMBER":
                    if (_sortAscending) Globals.COL01_SERIALNUMBER.Header += " ▲";
                    else Globals.COL01_SERIALNUMBER.Header += " ▼";
                    break;
                case "IP_ADDRESS":
                    if (_sortAscending) Globals.COL02_IPADDRESS.Header += " ▲";
                    else Globals.COL02_IPADDRESS.Header += " ▼";
                    break;
                case "SERVER_CONFIGURATION":
                    if (_sortAscending) Globals.COL03_SERVERCONFIG.Header += " ▲";
                    else Globals.COL03_SERVERCONFIG.Header += " ▼";
                    break;
                case "STATUS":
                    if (_sortAscending) Globals.COL04_STATUS.Header += " ▲";
                    else Globals.COL04_STATUS.Header += " ▼";
                    break;
                case "MAC_ADDRESS":
                    if (_sortAscending) Globals.COL05_DEVICEID.Header += " ▲";
                    else Globals.COL05_DEVICEID.Header += " ▼";
                    break;
                case "ENCRYPTION":
                    if (_sortAscending) Globals.COL11_ENCRYPTION.Header += " ▲";
                    else Globals.COL11_ENCRYPTION.Header += " ▼";
                    break;
            }
        }
        //==============================================================
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            // A click that is not on a column header throws inside the handler and the catch ends
            // it, after the match count has already been zeroed.
            try
            {
                // Zeroed because the re-adds below count matches again through addDevicesListView.
                MatchesFoundLabel.Content = "0";

                    // NOTE: There could be 2 reasons that a header in the gridview was clicked
                    //       1. The sorting criteria changed: 
                    //          1. DEVICE_TYPE 
                    //          2. SERIAL_NUMBER
                    //          3. IP_ADDRESS
                    //          4. SERVER_CONFIGURATION
                    //          5. STATUS
                    //          6. MAC_ADDRESS
                    //          7. ENCRYPTION

                    // NOTE: 2. The header was clicked when the sorting type stayed the same, but the sort order reversed in relation to the last time it was clicked.

                GridViewColumnHeader column = (e.OriginalSource as GridViewColumnHeader);

                // Sort type changed so resort ascending
                if (Globals.SORT_TYPE != "DEVICE_TYPE" && column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[4]))
                    { _sortAscending = true; Globals.SORT_TYPE = "DEVICE_TYPE"; }
                else if (Globals.SORT_TYPE != "SERIAL_NUMBER" && column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[5]))
                    { _sortAscending = true; Globals.SORT_TYPE = "SERIAL_NUMBER"; }
                else if (Globals.SORT_TYPE != "IP_ADDRESS" && column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[6]))
                    { _sortAscending = true; Globals.SORT_TYPE = "IP_ADDRESS"; }
                else if (Globals.SORT_TYPE != "SERVER_CONFIGURATION" && column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[7]))
                    { _sortAscending = true; Globals.SORT_TYPE = "SERVER_CONFIGURATION"; }
                else if (Globals.SORT_TYPE != "STATUS" && column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[8]))
                    { _sortAscending = true; Globals.SORT_TYPE = "STATUS"; }
                else if (Globals.SORT_TYPE != "MAC_ADDRESS" && column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[9]))
                    { _sortAscending = true; Globals.SORT_TYPE = "MAC_ADDRESS"; }
                else if (Globals.SORT_TYPE != "ENCRYPTION" && column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[48]))
                    { _sortAscending = true; Globals.SORT_TYPE = "ENCRYPTION"; }
                else // Sort type stayed the same so reverse ascending order
                    _sortAscending = !_sortAscending;

                // Copy the devices from the table into an array
                Device[] sortedDevices;

                // The snapshot is taken under the lock, and the sorting afterwards works on the
                // copy without holding it.
                int index = 0;
                lock (MainWindow.devicesTable)
                {
                    sortedDevices = new Device[MainWindow.devicesTable.Count];
                    foreach (KeyValuePair<string, Device> dev in MainWindow.devicesTable)
                        sortedDevices[index++] = dev.Value;
                }

                // Sorting the list
                Device temp;
                // Bubble sort into ascending order by the clicked column; pairs are swapped when
                // the left value is greater or equal. Serials "C","A","B" become "A","C","B" and
                // then "A","B","C" in the first pass.
                for (int i = 1; i < sortedDevices.Length; i++)  
                {
                    for (int j = 0; j < (sortedDevices.Length - i); j++)
                    {
                        bool forceBubbleDown = false;

                        // LUMPED SORTING
                        if (column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[4]) && sortedDevices[j].deviceType.CompareTo(sortedDevices[j + 1].deviceType) >= 0)
                        {
                            forceBubbleDown = true;
                        }
                        else if (column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[5]) && sortedDevices[j].serialNo.CompareTo(sortedDevices[j + 1].serialNo) >= 0)
                        {
                            forceBubbleDown = true;
                        }
                        else if (column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[6]) && sortedDevices[j].ipAddress.CompareTo(sortedDevices[j + 1].ipAddress) >= 0)
                        {
                            forceBubbleDown = true;
                        }
                        else if (column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[7]) && sortedDevices[j].serverConfig.CompareTo(sortedDevices[j + 1].serverConfig) >= 0)
                        {
                            forceBubbleDown = true;
                        }
                        else if (column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[8]) && sortedDevices[j].status.CompareTo(sortedDevices[j + 1].status) >= 0)
                        {
                            forceBubbleDown = true;
                        }
                        else if (column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[9]) && sortedDevices[j].deviceId.CompareTo(sortedDevices[j + 1].deviceId) >= 0)
                        {
                            forceBubbleDown = true;
                        }
                        else if (column.Column.Header.ToString().Contains(Globals.LANGUAGE_TABLE[48]) && sortedDevices[j].encrypted.ToString().CompareTo(sortedDevices[j + 1].encrypted.ToString()) >= 0)
                        {
                            forceBubbleDown = true;
                        }

                        if (forceBubbleDown)
                        {
                            temp = sortedDevices[j];
                            sortedDevices[j] = sortedDevices[j + 1];
                            sortedDevices[j + 1] = temp;
                        }
                    }
                }

                // Update the column header in adherence to the new sorting requirements
                UpdateColumnHeaders();

                // Displaying the array of Devices in the correct order
                int start = 0;
                int end = sortedDevices.Length - 1;

                // To display it in descending order, reverse it...
                if (_sortAscending == false)
                {
                    // Descending order is the ascending result reversed in place by swapping from
                    // both ends.
                    while (start < end)
                    {
                        temp = sortedDevices[start];
                        sortedDevices[start++] = sortedDevices[end];
                        sortedDevices[end--] = temp;
                    }
                }

                // Finally display it LOCALLY ONLY
                DevicesListView.Items.Clear();

                for (int i = 0; i < sortedDevices.Length; i++ )
                {
                    // Each add goes through the search filter and GetInsertionIndex, so only
                    // matching devices show and the match count is rebuilt.
                    addDevicesListView(sortedDevices[i]);
                }

                // HACK: Restore the user selected item if it exists
                if (userSelectedDevice != null)
                {
                    // A selected device now hidden by the filter gives index -1, which clears the
                    // selection.
                    DevicesListView.SelectedIndex = DevicesListView.Items.IndexOf(userSelectedDevice);
                }
            }
            catch
            {
                
                
            }
            
        }
        //------------------------------------------------------------------

        private void OnButton_Click(object sender, RoutedEventArgs e)
        {
            // The first branch binds the socket and starts the threads; the else branch only
            // resumes a sender paused by Off.
            if (_listenerReady == false) // Only look at this variable. It's reassigned if the start up fails.
            {
                // NOTE: just in case the loopback was off when they switched it off
                _pauseListview = false;

                NextTransmissionLabel.Foreground = new SolidColorBrush(Colors.Green); 
                NicMessageLabel.Foreground = new SolidColorBrush(Colors.Red); 

                try
                {
                    MulticastOption multicastOptions = new MulticastOption(Globals.MCASTADDR, Globals.NETWORK_INTERFACE_IP);

                    // Must be set before Bind to allow the port to be shared with other sockets.
                    Globals.UDPCLIENT.ExclusiveAddressUse = false;

                    // NOTE : IN THIS APPLICATION, THE SENDER IS re-USING THE SAME SOCKET TO SEND, AND THEN
                    //        WANT TO END UP RECEIVING THE RESPONSE.

                    // The socket must be bound before it joins the group.
                    Globals.UDPCLIENT.Client.Bind(Globals.RECEIVEREP);
                    // Network Interface to use
                    Globals.UDPCLIENT.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, multicastOptions); // Join the multicast group                               
                    // Sets the adapter used for outgoing multicast, matching the one used to join.
                    Globals.UDPCLIENT.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, Globals.NETWORK_INTERFACE_IP.GetAddressBytes()); // Sets the network interface card for multicasting
                    _clientActive = true;
                }
                catch
                {
                    // An error is reported only if the socket was never set up successfully.
                    if (_clientActive == false)
                    {
                        // GO BACK TO MAIN MENU
                        ErrorMessageWindow();
                        return;
                    }
                }

                if (_clientActive)
                {
                    // The adapter can no longer be changed because the socket is now bound to it.
                    NicsListView.IsEnabled = false;
                    SelectNicButton.IsEnabled = false;
                    SaveAsDefaultNicButton.IsEnabled = false;
                    NicMessageLabel.Content = Globals.LANGUAGE_TABLE[115]; 

                    UpdateButton(OnButton, OnButton_logo, false);
                    UpdateButton(OffButton, OffButton_logo, true);
                    UpdateButton(DirectIpButton, DirectIpButton_logo, true);

                    // Cleared before the threads start so the sender really waits for this
                    // PacketProcessor.
                    _listenerReady = false;

                    // BACKGROUND THREADS //
                    _PACKETPROCESSOR = new Thread(this.PacketProcessor);
                    _PACKETPROCESSOR.IsBackground = true;

                    _LISTENER = new Thread(this.Listener);
                    _LISTENER.IsBackground = true;

                    // NOTE: 4 SENDER SPECIFIC
                    Thread SENDER = new Thread(this.SenderCMD01Q);
                    SENDER.IsBackground = true;
                    _autoRefreshOn = true;

                    UpdateButton(RefreshButton, RefreshButton_logo, true);

                    _stopListening = false;
                    _stopSending = false;

                    // Start order: PacketProcessor sets _listenerReady, the listener starts
                    // receiving, and the sender waits for that flag before its first send.
                    _PACKETPROCESSOR.Start();
                    _LISTENER.Start();
                    SENDER.Start();
                }
            }
            else
            {
                NextTransmissionLabel.Foreground = new SolidColorBrush(Colors.Green);
                NextTransmissionLabel.Content = "";

                UpdateButton(OnButton, OnButton_logo, false);
                UpdateButton(OffButton, OffButton_logo, true);

                // Clearing both flags lets the sender leave whichever wait Off left it in and lets
                // replies into the list again.
                _stopSending = false;
                _pauseListview = false;

                UpdateButton(RefreshButton, RefreshButton_logo, true);
                UpdateButton(DirectIpButton, DirectIpButton_logo, true);
            }
        }

        /// <summary>
        /// Pauses discovery without stopping the threads or releasing the socket: sending stops,
        /// replies are dropped, and the buttons that need a live list are disabled.
        /// </summary>
        private void OffButton_Click(object sender, RoutedEventArgs e)
        {
            NextTransmissionLabel.Foreground = new SolidColorBrush(Colors.Red);
            NextTransmissionLabel.Content = Globals.LANGUAGE_TABLE[14];

            UpdateButton(OnButton, OnButton_logo, true);
            UpdateButton(OffButton, OffButton_logo, false);

            _stopSending = true;

            _pauseListview = true;
            UpdateButton(RefreshButton, RefreshButton_logo, false);
            UpdateButton(ConfigureButton, ConfigureButton_logo, false);
            UpdateButton(DirectIpButton, DirectIpButton_logo, false);
        }

        private void McastLoopBackTestButton_Click(object sender, RoutedEventArgs e)
        {
            // Before the first successful On there is no socket, so only entry 23 is shown.
            if (_autoRefreshOn == false)
            {
                LoopbackTextBox.Text = Globals.LANGUAGE_TABLE[23];
                LoopbackTextBox.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                LoopbackTextBox.Text = Globals.LANGUAGE_TABLE[25] + " " + string.Format("{0:HH:mm:ss tt}", DateTime.Now);
                LoopbackTextBox.Foreground = new SolidColorBrush(Colors.Red);

                // The payload is the local IP plus a fixed suffix; XmlParser recognises the echoed
                // copy and reports it in green.
                Globals.SendMessage(Globals.LOCALIPADDRESS + "LOOPBACKTEST");
            }
            
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // SenderCMD01Q consumes the flag at its next tick unless the countdown is held by idle
            // or pause.
            _manualRefresh = true;
            UpdateButton(ConfigureButton, ConfigureButton_logo, false);
            SearchBarTextBox.Dispatcher.Invoke(new VoidCallback(this.ClearSearchBar));
        }

        private void SetToDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            // Same 30-second default GetRefreshRate falls back to.
            TransmissionSlider.Value = 30;
            SecMinComboBox.SelectedIndex = 0;
        }

        private void ConfigureButton_Click(object sender, RoutedEventArgs e)
        {
            Globals.COMM_TYPE = "MULTICAST";
            OpenDeviceConfiguration();
        }

        private void DirectIpButton_Click(object sender, RoutedEventArgs e)
        {
            // The main window stays disabled until the direct-IP flow, including any configuration
            // dialog, has finished.
            this.IsEnabled = false;

            // Open the Add Device Window
            AddDevice window = new AddDevice();
            window.Owner = this;
            window.ShowDialog();

            // Check if an ip address was specified
            if (ClientGlobals.CLIENT_DEVICE.ipAddress != null)
            {
                // Specify a unicast tcp connection
                Globals.COMM_TYPE = "CLIENTSOCKET";
                OpenDeviceConfiguration();

                DevCfgErrorMsg ec = new DevCfgErrorMsg();
                ec.Owner = this;
                ec.ShowDialog();
            }

            this.IsEnabled = true;
        }

        private void DevicesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Configure is offered only while sending is on and no refresh is pending, since a
            // pending refresh clears the table.
            if (_manualRefresh == false && _stopSending == false)
                UpdateButton(ConfigureButton, ConfigureButton_logo, true);
        }
        private void SecMinComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshRateChanged();
        }
        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AboutMenuItemWindow window = new AboutMenuItemWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        private void Compatibility_Click(object sender, RoutedEventArgs e)
        {
            // Opened from the menu with false, unlike the constructor's true, and its first check
            // box is shown greyed.
            CompatibilityPrompt cp = new CompatibilityPrompt(false);
            cp.CheckBox0.Foreground = new SolidColorBrush(Colors.Gray);
            cp.Owner = this;
            cp.ShowDialog();
        }
        //==================================================================
        private void TransmissionSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            RefreshRateChanged();
        }
        //========================================================================================
        private void EnglishMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem_Click("ENGLISH");
        }

        private void PortugueseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem_Click("PORTUGUESE");
        }

        private void SpanishMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem_Click("SPANISH");
        }

        private void ChineseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem_Click("CHINESE");
        }

        /// <summary>
        /// Switches the UI language; the old placeholder text is captured before LanguageSelect
        /// replaces the table, so SetListviewLanguage can find devices still showing it.
        /// </summary>
        private void MenuItem_Click(string language)
        {
            string oldPlaceholder = Globals.LANGUAGE_TABLE[132];
            Globals.LANGUAGE_SELECTION = language;
            LanguageSelect();
            SetMainWindowLanguage();
            // Recomputes the unit label that SetMainWindowLanguage set to plural seconds, and
            // saves the refresh setting again.
            RefreshRateChanged(); // the unit label for the current unit and value
            LoopbackTextBox.Text = "";
            SetListviewLanguage(oldPlaceholder);
            // Runs last so the sort arrow reflects the current sort instead of the fixed
            // device-type arrow.
            UpdateColumnHeaders();
        }

        private void ClearSearchBar()
        {
            SearchBarTextBox.Text = "";
        }

        /// <summary>
        /// An empty search shows every device; otherwise the list is rebuilt with only matching
        /// devices and their count.
        /// </summary>
        private void SearchBarTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SearchBarTextBox.Text.Length == 0)
            {
                MatchesFoundLabel.Content = "0";

                ClearDevicesListView();

                // Update (Display the whole lot)
                lock (devicesTable)
                foreach (KeyValuePair<string, Device> pair in devicesTable)
                {
                    Device displayDev = pair.Value;
                    addDevicesListView(displayDev);
                }
            }
            else
            {
                int numberOfMatches = 0;
                // Clear the listview
                ClearDevicesListView();

                try
                {
                    // For each of the devices in the table:
                    lock (devicesTable)
                    foreach (KeyValuePair<string, Device> pair in devicesTable)
                    {
                        Device displayDev = pair.Value;

                        try
                        {
                            if (FindWordInDevice(displayDev))
                            {
                                numberOfMatches++;

                                addDevicesListView(pair.Value);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch { }

                // Replaces the running count that addDevicesListView kept while the loop ran.
                MatchesFoundLabel.Content = numberOfMatches.ToString();
            }
        }
        /// <summary>
        /// Case-insensitive substring search over device type, serial, IP address, server
        /// configuration and MAC; only ASCII letters are folded, all other characters must match
        /// exactly.
        /// </summary>
        private bool FindWordInDevice(Device dev)
        {
            string word = SearchBarTextBox.Text;

            // These are all the strings to search
            string[] strsToSeach = { dev.deviceType, dev.serialNo, dev.ipAddress, dev.serverConfig, dev.deviceId };

            // For each of the strings to search in listview's device
            for (int i = 0; i < strsToSeach.Length; i++)
            {
                // An empty search word matches at the first character, so any device with at least
                // one non-empty field passes.
                for (int j = 0; j < strsToSeach[i].Length; j++)
                {

                    // Stop when the rest of the string is shorter than the search word
                    if (word.Length > strsToSeach[i].Length - j)
                    {
                        // Stops at the position where the rest of the field is shorter than the
                        // word.
                        break;
                    }

                    bool ok = true;
                    int pos = j;
                    for (int k = 0; k < word.Length; k++)
                    {

                        bool isMatch = false;

                        int wordChar = word[k];
                        int textChar = strsToSeach[i][pos++];
                        if (wordChar != textChar)
                        {
                            // 'A'–'Z' (65–90) also match their lower-case letter 32 higher, and
                            // 'a'–'z' (97–122) match the letter 32 lower: "ab" matches "xAB"
                            // starting at index 1.
                            if (wordChar >= 65 && wordChar <= 90 && wordChar + 32 == textChar) isMatch = true;
                            else if (wordChar >= 97 && wordChar <= 122 && wordChar - 32 == textChar) isMatch = true;

                            if (!isMatch) { ok = false; break; }
                        }
                    }

                    if (ok) return true;
                }
            }
            return false;
        }

        #region NIC Manipulations
        /// <summary>
        /// Records the adapter row under a left click, found the same way as for device rows.
        /// </summary>
        private void NicsListView_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while ((dep != null) && !(dep is ListViewItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null) return;

            userSelectedNic = (Nic)NicsListView.ItemContainerGenerator.ItemFromContainer(dep);
        }

        /// <summary>
        /// Uses the selected adapter for receiving by rebuilding RECEIVEREP; it takes effect at the
        /// next On because the socket binds only then. With nothing selected the cast gives null,
        /// the access throws and nothing changes.
        /// </summary>
        private void SelectNic()
        {
            try
            {
                Globals.COMM_TYPE = "MULTICAST";

               Nic nic = (Nic)NicsListView.SelectedItem;
               CurrentNicTextBox.Text = nic.nicName;
               Globals.NETWORK_INTERFACE_IP = nic.nicIp;

               CurrentNicTextBox.Text = nic.nicName;
               Globals.RECEIVEREP = new IPEndPoint(Globals.NETWORK_INTERFACE_IP, Globals.MULTICAST_PORT);
            }
            catch
            {

            }
        }

        protected void NicsListView_HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
           SelectNic();
        }

        private void SelectNicButton_Click(object sender, RoutedEventArgs e)
        {
            SelectNic();
        }

        private void SaveAsDefaultNicButton_Click(object sender, RoutedEventArgs e)
        {
            // Rewrites CALRILIO.ini with the name in the text box, so GetNics picks this adapter
            // at the next start.
            SaveAsDefaultNic(CurrentNicTextBox.Text);
            NicMessageLabel.Foreground = new SolidColorBrush(Colors.Green);
            NicMessageLabel.Content = "✔    " + CurrentNicTextBox.Text;
        }
        #endregion
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing runs OnClosed, which stops the threads and shuts the application down.
            Close();
        }

        
    }//end of Mainwindow Class
}
