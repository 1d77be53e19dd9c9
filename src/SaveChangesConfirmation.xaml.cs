/*
 * Sends saved device-setting changes as XML packets and shows, for each settings group, whether
 * the target device confirmed it. The constructor starts a background packet-processor thread and
 * an Updater thread, then builds and sends a packet for each changed group and sets that group's
 * Expected flag. PacketProcessor drains the shared receive queue into XmlParser, which sets a
 * group's Confirmed flag when an OK reply comes from the same physical address. Updater polls
 * these flags and redraws the labels through the dispatcher. When all groups are confirmed, or
 * after about 20 seconds, it clears _pending and _listen, shows final states and enables OK. The
 * flags are volatile because the UI thread and both worker threads share them.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.Xml;

namespace CALRILIO
{
    /// <summary>
    /// Interaction logic for SaveChangesConfirmation.xaml
    /// </summary>
    public partial class SaveChangesConfirmation : Window
    {
        /// <summary>
        /// Expected flags are set just before a group's packet is sent and cleared by the label
        /// methods once the group reaches a final confirmed or failed state; CheckForAllChanges
        /// treats a cleared flag as done.
        /// </summary>
        private volatile bool _generalTabExpected = false;
        private volatile bool _networkTabExpected = false;
        private volatile bool _serverTabExpected = false;
        private volatile bool _clockTabExpected = false;
        /// <summary>
        /// Confirmed flags are set only by XmlParser, on the packet-processor thread, for a reply
        /// with result OK from the target device.
        /// </summary>
        private volatile bool _generalTabConfirmed = false;
        private volatile bool _networkTabConfirmed = false;
        private volatile bool _serverTabConfirmed = false;
        private volatile bool _clockTabConfirmed = false;
        /// <summary>
        /// _listen keeps PacketProcessor looping; _pending stays true while Updater is still
        /// waiting, so an unconfirmed group shows as waiting rather than failed.
        /// </summary>
        private volatile bool _listen = true;
        private volatile bool _pending = true;
        /// <summary>
        /// Counter and its string form from Globals.UpdateTns; both start from the caller's tns
        /// value.
        /// </summary>
        private volatile int _intTns;
        private volatile int _serverChangeMeth;
        private volatile string _physicalAddress;
        private volatile string _strTns;
        /// <summary>
        /// Last parsed reply fields, written only by XmlParser; each becomes "N/A" when it cannot
        /// be read.
        /// </summary>
        private volatile string _cmd;
        private volatile string _flag;
        private volatile string _result;
        private volatile string _replyPhyAddr;

        private volatile bool _generalTab;
        private volatile bool _networkTab;
        private volatile bool _datetimeChanged;
        private volatile bool _timezoneChanged;


        /// <summary>
        /// Marked as a background thread below, so it does not keep the process alive; its loop
        /// ends when _listen goes false.
        /// </summary>
        private Thread _PACKETPROCESSOR;

        public SaveChangesConfirmation(bool general, bool network, bool dateTime, bool timezone, int server, int tns, string physicalAddress, bool showServerTab)
        {
            InitializeComponent();

            this.Title = Globals.LANGUAGE_TABLE[119];
            this.ProgressLabel.Content = Globals.LANGUAGE_TABLE[120];
            this.GeneralTabLabel.Content = "\t" + Globals.LANGUAGE_TABLE[121];
            this.NetworkTabLabel.Content = "\t" + Globals.LANGUAGE_TABLE[122];
            this.ClockTabLabel.Content = "\t" + Globals.LANGUAGE_TABLE[123];
            this.ServerTabLabel.Content = "\t" + Globals.LANGUAGE_TABLE[124];
            if (!showServerTab) ServerTabLabel.Content = "";


            // Started before any packet is sent, so replies that arrive while the constructor is
            // still sending are processed.
            _PACKETPROCESSOR = new Thread(new ThreadStart(PacketProcessor));
            _PACKETPROCESSOR.IsBackground = true;
            _PACKETPROCESSOR.Start();

            // XmlParser compares every reply's source address against this value.
            this._physicalAddress = physicalAddress;
            this._intTns = tns;
            this._strTns = Globals.UpdateTns(this._intTns);

            this._generalTab = general;
            this._networkTab = network;
            this._datetimeChanged = dateTime;
            this._timezoneChanged = timezone;
            this._serverChangeMeth = server;


            // Updater sleeps 100 ms before its first check, so the Expected flags set by the sends
            // below are normally in place by then; if none is set, CheckForAllChanges passes at
            // once and Updater finishes immediately.
            Thread timer = new Thread(new ThreadStart(Updater));
            timer.IsBackground = true;
            timer.Start();

            // Both values are read once here, so every header built below uses them.
            string destPhyAddr = _physicalAddress;
            string headerTns = _strTns;

            // In client-socket mode the header carries a fixed destination address and TNS instead
            // of the device's own address and the current TNS.
            if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                destPhyAddr = "FFFFFFFFFFFF";
                headerTns = "00000001";
            }

            // send "general tab" changes
            if (_generalTab)
            {
                // Set before sending, so Updater and CheckForAllChanges wait for this group's
                // reply.
                _generalTabExpected = true;

                // Log name and location are escaped with SecurityElement.Escape, so characters
                // such as < or & in them cannot break the XML; the timezone is inserted as is.
                string xmlPacket = "<?xml version=\"1.0\"?>" +
                            "<MCAST-MSG>" +
                            "<HEADER><MSGTYPE><CMD>10</CMD><FLAG>S</FLAG><ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY></SOURCE><DEST><LOG>Dev</LOG><PHY>" + destPhyAddr + "</PHY></DEST><TNS>" + headerTns + "</TNS><TICKET>000000</TICKET></HEADER>" +
                            "<DATA>" +
                            "<DEVICE><LOG-NAME>" + System.Security.SecurityElement.Escape(DevCfgGlobals.logName) + "</LOG-NAME></DEVICE>" +
                            "<LOCATION>" + System.Security.SecurityElement.Escape(DevCfgGlobals.location) + "</LOCATION>" +
                            "<TIMEZONE>" + DevCfgGlobals.devTimezone + "</TIMEZONE>" +
                            "</DATA>" +
                            "</MCAST-MSG>";

                // The constructor already runs on the UI thread, so Invoke runs the append
                // directly; only this packet is echoed to the test box.
                this.testbox.Dispatcher.Invoke(new StringCallback(this.updateTestbox), "\nxmlPacket = " + xmlPacket);

                // Every send is preceded by a 50 ms pause on the UI thread, so with all four
                // groups changed the constructor sleeps at least 200 ms before the window appears.
                Thread.Sleep(50);
                sendPacket(xmlPacket);

                _intTns += 1;
                _strTns = Globals.UpdateTns(_intTns);
            }

            // send "network tab" changes
            if (_networkTab)
            {
                _networkTabExpected = true;

                // Network values go in exactly as stored in DevCfgGlobals; DNS uses the AUTO and
                // search-path values plus three fixed server slots.
                string xmlPacket = "<?xml version=\"1.0\"?>" +
                            "<MCAST-MSG>" +
                            "<HEADER><MSGTYPE><CMD>02</CMD><FLAG>S</FLAG><ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY></SOURCE><DEST><LOG>Dev</LOG><PHY>" + destPhyAddr + "</PHY></DEST><TNS>" + headerTns + "</TNS><TICKET>000000</TICKET></HEADER>" +
                            "<DATA>" +
                            "<NETCFG>" +
                            "<HOSTNAME>" + DevCfgGlobals.dataHostname + "</HOSTNAME>" +
                            "<IPCFGSRC>" + DevCfgGlobals.dataIpcfgsrc + "</IPCFGSRC>" +
                            "<IPADDR>" + DevCfgGlobals.dataIpaddr + "</IPADDR>" +
                            "<NETMASK>" + DevCfgGlobals.dataNetmask + "</NETMASK>" +
                            "<GATEWAY>" + DevCfgGlobals.dataGateway + "</GATEWAY>" +
                            "<DNS><AUTO>" + DevCfgGlobals.dnsAuto + "</AUTO>" +
                            "<SRCHPATH>" + DevCfgGlobals.dnsSrchpath + "</SRCHPATH>" +
                            "<SVR01>" + DevCfgGlobals.dnsSvr01 + "</SVR01>" +
                            "<SVR02>" + DevCfgGlobals.dnsSvr02 + "</SVR02>" +
                            "<SVR03>" + DevCfgGlobals.dnsSvr03 + "</SVR03>" +
                            "</DNS></NETCFG></DATA></MCAST-MSG>";

                Thread.Sleep(50);
                sendPacket(xmlPacket);

                _intTns += 1;
                _strTns = Globals.UpdateTns(_intTns);
            }


            // send IP
            if (_serverChangeMeth == 1)
            {
                _serverTabExpected = true;

                // Method 1 fills IPADDR and leaves URL and FQDN empty; security is fixed enabled
                // with an empty user name and password.
                string xmlPacket = "<?xml version=\"1.0\"?>" +
                            "<MCAST-MSG>" +
                            "<HEADER><MSGTYPE><CMD>04</CMD><FLAG>S</FLAG><ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY></SOURCE><DEST><LOG>Dev</LOG><PHY>" + destPhyAddr + "</PHY></DEST><TNS>" + headerTns + "</TNS><TICKET>000000</TICKET></HEADER>" +
                            "<DATA>" +
                            "<SVRCONN>" +
                            "<METH>" + _serverChangeMeth + "</METH>" +
                            "<URL></URL>" +
                            "<FQDN></FQDN>" +
                            "<IPADDR>" + DevCfgGlobals.svrIpaddr + "</IPADDR>" +
                            "<PORT>" + DevCfgGlobals.svrPort + "</PORT>" +
                            "<SECURITY>" +
                            "<EN>1</EN>" +
                            "<UN></UN>" +
                            "<PW></PW>" +
                            "</SECURITY>" +
                            "</SVRCONN>" +
                            "</DATA>" +
                            "</MCAST-MSG>";

                Thread.Sleep(50);
                sendPacket(xmlPacket);

                _intTns += 1;
                _strTns = Globals.UpdateTns(_intTns);
            }
            // send FQDN
            else if (_serverChangeMeth == 2)
            {
                // Same layout as method 1, but with FQDN filled and IPADDR left empty.
                _serverTabExpected = true;

                string xmlPacket = "<?xml version=\"1.0\"?>" +
                            "<MCAST-MSG>" +
                            "<HEADER><MSGTYPE><CMD>04</CMD><FLAG>S</FLAG><ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY></SOURCE><DEST><LOG>Dev</LOG><PHY>" + destPhyAddr + "</PHY></DEST><TNS>" + headerTns + "</TNS><TICKET>000000</TICKET></HEADER>" +
                            "<DATA>" +
                            "<SVRCONN>" +
                            "<METH>" + _serverChangeMeth + "</METH>" +
                            "<URL></URL>" +
                            "<FQDN>" + DevCfgGlobals.svrFqdn + "</FQDN>" +
                            "<IPADDR></IPADDR>" +
                            "<PORT>" + DevCfgGlobals.svrPort + "</PORT>" +
                            "<SECURITY>" +
                            "<EN>1</EN>" +
                            "<UN></UN>" +
                            "<PW></PW>" +
                            "</SECURITY>" +
                            "</SVRCONN>" +
                            "</DATA>" +
                            "</MCAST-MSG>";

                Thread.Sleep(50);
                sendPacket(xmlPacket);

                _intTns += 1;
                _strTns = Globals.UpdateTns(_intTns);
            }

            // A single packet covers both clock changes and always carries the new local time and
            // the timezone fields, whichever of them changed.
            if (_datetimeChanged || _timezoneChanged)
            {
                _clockTabExpected = true;

                string xmlPacket = "<?xml version=\"1.0\"?>" +
                            "<MCAST-MSG>" +
                            "<HEADER><MSGTYPE><CMD>9</CMD><FLAG>S</FLAG><ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY></SOURCE><DEST><LOG>Dev</LOG><PHY>" + destPhyAddr + "</PHY></DEST><TNS>" + headerTns + "</TNS><TICKET>000000</TICKET></HEADER>" +
                            "<DATA>" +
                            "<LOCAL-TIME>" +
                            "<SEC>" + DevCfgGlobals.newSec + "</SEC>" +
                            "<MIN>" + DevCfgGlobals.newMin + "</MIN>" +
                            "<HOUR>" + DevCfgGlobals.newHour + "</HOUR>" +
                            "<MDAY>" + DevCfgGlobals.newMday + "</MDAY>" +
                            "<MON>" + DevCfgGlobals.newMon + "</MON>" +
                            "<YEAR>" + DevCfgGlobals.newYear + "</YEAR>" +
                            "<WDAY></WDAY>" +
                            "<YDAY></YDAY>" +
                            "<ISDST></ISDST>" +
                            "</LOCAL-TIME>" +
                            "<TIMEZONE>" +
                            "<TZ-ID>" + DevCfgGlobals.newTzId + "</TZ-ID>" +
                            "<TZ-DESC>" + DevCfgGlobals.newTzDesc + "</TZ-DESC>" +
                            "<TZ-NAME></TZ-NAME>" +
                            "<TZ-VAR>" + DevCfgGlobals.newTzVar + "</TZ-VAR>" +
                            "<TZ-DST-AA>" + DevCfgGlobals.newTzDst + "</TZ-DST-AA>" +
                            "</TIMEZONE>";
                // Added only when the timezone changed and the date/time did not: dateTime=false
                // with timezone=true appends <TZ-ONLY>1</TZ-ONLY>, while both true sends the full
                // packet without it.
                if (!_datetimeChanged && _timezoneChanged)
                    xmlPacket += "<TZ-ONLY>1</TZ-ONLY>";

                // Appended after the optional TZ-ONLY element so that element ends up inside DATA.
                xmlPacket += "</DATA></MCAST-MSG>";


                Thread.Sleep(50);
                sendPacket(xmlPacket);

                _intTns += 1;
                _strTns = Globals.UpdateTns(_intTns);
            }

        }

        private void updateTestbox(string text)
        {
            testbox.AppendText(text);
        }

        /// <summary>
        /// These small helpers are run by Updater through the dispatcher, because WPF controls can
        /// be changed only on their own UI thread.
        /// </summary>
        private void enableOkButton(bool enable)
        {
            OkButton.IsEnabled = enable;
        }

        /// <summary>
        /// Adds one dot for each Updater poll, about every 400 ms, as a progress indicator.
        /// </summary>
        private void UpdateProgressLabel()
        {
            ProgressLabel.Content += ".";
        }


        private void ClearProgressLabel()
        {
            ProgressLabel.Content = "";
        }


        /// <summary>
        /// Routes by Globals.COMM_TYPE. Multicast sends through Globals; client-socket sends
        /// through DevCfgGlobals and swallows any exception. Any other mode sends nothing.
        /// </summary>
        private void sendPacket(string xmlPacket)
        {
            if (Globals.COMM_TYPE == "MULTICAST")
            {
                Globals.SendMessage(xmlPacket);
            }
            else if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                try
                {
                    DevCfgGlobals.SendMessage(xmlPacket);
                }
                catch { }
            }
        }
        #region Tick Marks



        /// <summary>
        /// Three-state label logic, repeated by the other TabLabelChange methods. When confirmed,
        /// it shows a green check with table entry 125 and clears Expected. While _pending, it
        /// shows gray entry 126. After Updater clears _pending, it shows a red cross with entry 127
        /// and clears Expected. Once Expected is false the method does nothing, so the final state
        /// sticks.
        /// </summary>
        private void GeneralTabLabelChange()
        {
            if (_generalTabExpected)
            {
                this.GeneralTabLabel.FontWeight = FontWeights.Bold;

                if (_generalTabConfirmed)
                {
                    _generalTabExpected = false;
                    this.GeneralTabLabel.Content = "✔\t" + Globals.LANGUAGE_TABLE[121] + " - " + Globals.LANGUAGE_TABLE[125];
                    this.GeneralTabLabel.Foreground = new SolidColorBrush(Colors.Green);
                }
                else if (_pending)
                {
                    this.GeneralTabLabel.Content = "\t" + Globals.LANGUAGE_TABLE[121] + " - " + Globals.LANGUAGE_TABLE[126];
                    this.GeneralTabLabel.Foreground = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    _generalTabExpected = false;
                    this.GeneralTabLabel.Content = "✖\t" + Globals.LANGUAGE_TABLE[121] + " - " + Globals.LANGUAGE_TABLE[127];
                    this.GeneralTabLabel.Foreground = new SolidColorBrush(Colors.Red);
                }
            }
        }

        /// <summary>
        /// Same three-state logic as GeneralTabLabelChange, for the network group and table entry
        /// 122.
        /// </summary>
        private void NetworkTabLabelChange()
        {
            if (_networkTabExpected)
            {
                this.NetworkTabLabel.FontWeight = FontWeights.Bold;

                if (_networkTabConfirmed)
                {
                    _networkTabExpected = false;
                    this.NetworkTabLabel.Content = "✔\t" + Globals.LANGUAGE_TABLE[122] + " - " + Globals.LANGUAGE_TABLE[125];
                    this.NetworkTabLabel.Foreground = new SolidColorBrush(Colors.Green);
                }
                else if (_pending)
                {
                    this.NetworkTabLabel.Content = "\t" + Globals.LANGUAGE_TABLE[122] + " - " + Globals.LANGUAGE_TABLE[126];
                    this.NetworkTabLabel.Foreground = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    _networkTabExpected = false;
                    this.NetworkTabLabel.Content = "✖\t" + Globals.LANGUAGE_TABLE[122] + " - " + Globals.LANGUAGE_TABLE[127];
                    this.NetworkTabLabel.Foreground = new SolidColorBrush(Colors.Red);
                }
            }
        }

        /// <summary>
        /// Same three-state logic as GeneralTabLabelChange, for the clock group and table entry
        /// 123.
        /// </summary>
        private void ClockTabLabelChange()
        {
            if (_clockTabExpected)
            {
                this.ClockTabLabel.FontWeight = FontWeights.Bold;

                if (_clockTabConfirmed)
                {
                    _clockTabExpected = false;
                    this.ClockTabLabel.Content = "✔\t" + Globals.LANGUAGE_TABLE[123] + " - " + Globals.LANGUAGE_TABLE[125];
                    this.ClockTabLabel.Foreground = new SolidColorBrush(Colors.Green);
                }
                else if (_pending)
                {
                    this.ClockTabLabel.Content = "\t" + Globals.LANGUAGE_TABLE[123] + " - " + Globals.LANGUAGE_TABLE[126];
                    this.ClockTabLabel.Foreground = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    _clockTabExpected = false;
                    this.ClockTabLabel.Content = "✖\t" + Globals.LANGUAGE_TABLE[123] + " - " + Globals.LANGUAGE_TABLE[127];
                    this.ClockTabLabel.Foreground = new SolidColorBrush(Colors.Red);
                }
            }
        }

        /// <summary>
        /// Same three-state logic as GeneralTabLabelChange, for the server group and table entry
        /// 124.
        /// </summary>
        private void ServerTabLabelChange()
        {
            if (_serverTabExpected)
            {
                this.ServerTabLabel.FontWeight = FontWeights.Bold;

                if (_serverTabConfirmed)
                {
                    _serverTabExpected = false;
                    this.ServerTabLabel.Content = "✔\t" + Globals.LANGUAGE_TABLE[124] + " - " + Globals.LANGUAGE_TABLE[125];
                    this.ServerTabLabel.Foreground = new SolidColorBrush(Colors.Green);
                }
                else if (_pending)
                {
                    this.ServerTabLabel.Content = "\t" + Globals.LANGUAGE_TABLE[124] + " - " + Globals.LANGUAGE_TABLE[126];
                    this.ServerTabLabel.Foreground = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    _serverTabExpected = false;
                    this.ServerTabLabel.Content = "✖\t" + Globals.LANGUAGE_TABLE[124] + " - " + Globals.LANGUAGE_TABLE[127];
                    this.ServerTabLabel.Foreground = new SolidColorBrush(Colors.Red);
                }
            }
        }

        /// <summary>
        /// Returns true when every still-expected group is confirmed; groups never sent, or already
        /// shown as final, count as done. For example, if only network was sent and no reply has
        /// come, it returns false; if nothing was sent, it returns true.
        /// </summary>
        private bool CheckForAllChanges()
        {
            if (_generalTabExpected && !_generalTabConfirmed)
                return false;
            if (_networkTabExpected && !_networkTabConfirmed)
                return false;
            if (_clockTabExpected && !_clockTabConfirmed)
                return false;
            if (_serverTabExpected && !_serverTabConfirmed)
                return false;

            return true;
        }

        /// <summary>
        /// Waits 100 ms, then polls up to 50 times with a 400 ms pause, about 20 seconds plus
        /// dispatcher time. Each pass redraws the expected labels and adds a progress dot, and the
        /// loop stops early once CheckForAllChanges passes.
        /// </summary>
        private void Updater()
        {
            Thread.Sleep(100);
            for (int i = 0; i < 50; ++i)
            {
                if (_generalTabExpected)
                    GeneralTabLabel.Dispatcher.Invoke(new VoidCallback(GeneralTabLabelChange));
                if (_networkTabExpected)
                    NetworkTabLabel.Dispatcher.Invoke(new VoidCallback(NetworkTabLabelChange));
                if (_clockTabExpected)
                    ClockTabLabel.Dispatcher.Invoke(new VoidCallback(ClockTabLabelChange));
                if (_serverTabExpected)
                    ServerTabLabel.Dispatcher.Invoke(new VoidCallback(ServerTabLabelChange));

                // Checked after the redraw, so a group confirmed in this pass already shows green
                // when the loop exits.
                if (CheckForAllChanges())
                {
                    break;
                }

                ProgressLabel.Dispatcher.Invoke(new VoidCallback(UpdateProgressLabel));
                Thread.Sleep(400);
            }

            // Clearing _listen ends PacketProcessor; clearing _pending before the final redraw
            // turns every still-unconfirmed group red.
            _listen = false;
            _pending = false;

            ProgressLabel.Dispatcher.Invoke(new VoidCallback(ClearProgressLabel));

            // Final pass; confirmed groups were already cleared from Expected, so they keep their
            // green state.
            GeneralTabLabel.Dispatcher.Invoke(new VoidCallback(GeneralTabLabelChange));
            NetworkTabLabel.Dispatcher.Invoke(new VoidCallback(NetworkTabLabelChange));
            ServerTabLabel.Dispatcher.Invoke(new VoidCallback(ServerTabLabelChange));
            ClockTabLabel.Dispatcher.Invoke(new VoidCallback(ClockTabLabelChange));

            // OK is enabled only here, after every label shows its final state.
            OkButton.Dispatcher.Invoke(new BooleanCallback(enableOkButton), true);
        }

        #endregion



        /// <summary>
        /// The loop spins without sleeping until _listen is false. A packet is removed from the
        /// queue before it is decrypted and parsed, so one that throws is dropped.
        /// </summary>
        private void PacketProcessor()
        {
            Globals.LogTimestamp("SaveChangesConfirmation->PacketProcessor() started");

            while (_listen)
            {
                // Multicast packets are decrypted before parsing, while client-socket packets are
                // parsed as dequeued; COMM_TYPE is read again on every pass.
                if (Globals.COMM_TYPE == "MULTICAST" && Globals.PACKETQUEUE.Count > 0)
                {
                    try
                    {
                        string packet = Globals.DecryptionHandler(Globals.PACKETQUEUE.Dequeue());

                        XmlParser(packet);
                    }
                    catch { }
                }
                if (Globals.COMM_TYPE == "CLIENTSOCKET" && ClientGlobals.PACKETQUEUE.Count > 0)
                {
                    try
                    {
                        XmlParser(ClientGlobals.PACKETQUEUE.Dequeue());
                    }
                    catch { }
                }
            }

            Thread.Sleep(25);
            Globals.LogTimestamp("SaveChangesConfirmation->PacketProcessor() ended");
        }

        /// <summary>
        /// Reads the header in document order: CMD first, then the node the reader lands on as
        /// FLAG, then the first PHY after that, which in this message layout is the SOURCE address.
        /// A failed field read gives "N/A" rather than aborting; any other exception drops the
        /// packet through the outer catch.
        /// </summary>
        private void XmlParser(string packet)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(packet)))
                {
                    reader.ReadToFollowing("CMD");
                    try { _cmd = reader.ReadElementContentAsString(); }
                    catch { _cmd = "N/A"; }

                    // FLAG is read from wherever the reader now stands; if that node is not an
                    // element, the read throws and _flag becomes "N/A".
                    reader.MoveToNextAttribute();
                    try { _flag = reader.ReadElementContentAsString(); }
                    catch { _flag = "N/A"; }

                    // Read physical address of sending device
                    reader.ReadToFollowing("PHY");
                    try { _replyPhyAddr = reader.ReadElementContentAsString(); }
                    catch { _replyPhyAddr = "N/A"; }

                    // Replies from other devices are not used here. Because this loop dequeues
                    // from the shared queue, a CMD 01 packet with flag R from another device is
                    // handed to Globals.AUTOREFRESHLIST instead of being lost; every other such
                    // packet is discarded.
                    if (_replyPhyAddr != _physicalAddress)
                    {
                        if (_cmd == "01" && _flag == "R")
                            Globals.AUTOREFRESHLIST.Add(packet);

                        return;
                    }

                    // Read result from the device
                    reader.ReadToFollowing("CMD-RESULT");
                    // If there is no CMD-RESULT element, ReadToFollowing leaves the reader at the
                    // end, the read throws and _result becomes "N/A".
                    try { _result = reader.ReadElementContentAsString(); }
                    catch { _result = "N/A"; }
                }

                if (_replyPhyAddr == _physicalAddress)
                {
                    // response (result) packets only
                    if (_flag == "r")
                    {
                        // Only a lowercase r flag with result OK confirms a group, chosen by CMD:
                        // 10 general, 02 network, 09 clock, 04 server. Any other result leaves the
                        // flag unset, so the group turns red when Updater times out.
                        if (_cmd == "10" && _result == "OK")
                            _generalTabConfirmed = true;
                        else if (_cmd == "02" && _result == "OK")
                            _networkTabConfirmed = true;
                        else if (_cmd == "09" && _result == "OK")
                            _clockTabConfirmed = true;
                        else if (_cmd == "04" && _result == "OK")
                            _serverTabConfirmed = true;
                    }
                }
            }
            catch
            { }
        }


        /// <summary>
        /// Closing the window by any path stops the PacketProcessor loop.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Globals.LogTimestamp("SaveChangesConfirmation->OnClosed()");
            _listen = false;
            base.OnClosed(e);
        }


        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            _listen = false;
            this.Close();
        }
    }
}
