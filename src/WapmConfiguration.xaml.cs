/*
 * Shows a status grid for sixteen numbered slots of one channel and gateway, and keeps it current
 * by sending a command 12 query and parsing the replies on a background thread. The constructor
 * fills parallel control lists, loads the refresh rate from a file and starts PacketProcessor.
 * That loop sends a query at once and then every _refreshRate seconds, takes packets from the
 * queue chosen by Globals.COMM_TYPE and hands them to XmlParser. Matching replies reach CMD_12_R,
 * which pushes per-slot updates to the UI thread through the Dispatcher. The worker and UI share
 * state through volatile fields: _listening ends the loop, _pause holds it while a slot dialog is
 * open, and _refreshBtnClicked with _refreshTime drive a manual refresh and its timeout.
 */
namespace CALRILIO
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Xml;
    using System.IO;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Collections.Generic;

    /// <summary>
    /// Interaction logic for WapmConfiguration.xaml
    /// </summary>
    public partial class WapmConfiguration : Window
    {
        /// <summary>
        /// The five lists run in parallel and are indexed by slot number. FillLists adds the first
        /// control twice, so index 0 is a filler and index n is the control for slot n, giving 17
        /// entries per list.
        /// </summary>
        private List<Label> NDE_LABELS_LIST =       new List<Label>();
        private List<Label> OEM_LABELS_LIST =       new List<Label>();
        private List<TextBox> COM_TEXTBOX_LIST =    new List<TextBox>();
        private List<TextBox> LNK_TEXTBOX_LIST =    new List<TextBox>();
        private List<Button> BTN_LIST =             new List<Button>();

        /// <summary>
        /// Inclusive bounds of the slot numbers that UpdateNumLabels paints black, parsed from the
        /// constructor arguments.
        /// </summary>
        private volatile int _low;
        private volatile int _high;
        /// <summary>
        /// Numeric transaction counter; _strTns holds its string form from Globals.UpdateTns and is
        /// sent in the TNS element of multicast queries.
        /// </summary>
        private volatile int _intTns;
        private volatile int _wapmCount;
        private volatile int _refreshRate;
        private volatile int _boardType;
        /// <summary>
        /// GetTicks seconds value stored when Refresh is clicked, or -1 when no manual refresh is
        /// pending; CheckManualRefreshTimeout acts only when it is 0 or more.
        /// </summary>
        private volatile int _refreshTime = -1;
        private volatile string _thisChannel;
        private volatile string _thisPim;
        private volatile string _phyAddr;
        private volatile string _strTns;
        /// <summary>
        /// The fields from _cmd to _oem are scratch values written while parsing on the worker
        /// thread. UpdateWapmLabels reads _comm, _linking and _oem through a blocking
        /// Dispatcher.Invoke, so it sees the values of the tuple being processed.
        /// </summary>
        private volatile string _cmd;
        private volatile string _flag;
        private volatile string _replyPhyAddr;
        private volatile string _channel;
        private volatile string _pim;
        private volatile string _wapm;
        private volatile string _oem;
        private volatile bool _comm;
        private volatile bool _linking;
        /// <summary>
        /// Starts true; clearing it ends the worker loop after its current pass and makes
        /// SenderCMD12Q return without sending.
        /// </summary>
        private volatile bool _listening = true;
        private volatile bool _pause = false;
        private volatile bool _refreshBtnClicked = false;

        /// <summary>
        /// Marked as a background thread in the constructor, so it does not keep the process alive.
        /// </summary>
        private Thread _PACKETPROCESSOR;

        private void ResetAllFields(int oem) // Switch = 0 for resetting Comm/Linking, = 1 for resetting all fields
        {
            // Starts at 1 to skip the filler at index 0; with any value other than 1 only the
            // backgrounds go back to #F0F0F0 and the text labels are kept.
            for (int i = 1; i < 17; i++)
            {
                if(oem == 1)
                    OEM_LABELS_LIST[i].Content = "";
                COM_TEXTBOX_LIST[i].Background = new BrushConverter().ConvertFrom("#F0F0F0") as SolidColorBrush;
                LNK_TEXTBOX_LIST[i].Background = new BrushConverter().ConvertFrom("#F0F0F0") as SolidColorBrush;
            }
        }

        /// <summary>
        /// Runs on the UI thread once per matching tuple. It turns a box green only when its flag
        /// is true and never turns one back; ResetAllFields clears the colours before each query.
        /// It also enables the slot's button.
        /// </summary>
        private void UpdateWapmLabels(int wapmnum)
        {
            if (_comm) COM_TEXTBOX_LIST[wapmnum].Background = new SolidColorBrush(Colors.Green);
            if (_linking) LNK_TEXTBOX_LIST[wapmnum].Background = new SolidColorBrush(Colors.Green);
            BTN_LIST[wapmnum].IsEnabled = true;
            OEM_LABELS_LIST[wapmnum].Content = _oem;
            // Stamps the status text with the current time, such as "3:07:45 PM" in an English
            // culture.
            RefreshStatusTextBox.Text = Globals.LANGUAGE_TABLE[146] + " " + string.Format("{0:h:mm:ss tt}", DateTime.Now);
        }

        private void UpdateTb(string str)
        {
            // Appends str on a new line of the text box tb.
            tb.AppendText("\n" + str);
        }

        /// <summary>
        /// Sets every caption from Globals.LANGUAGE_TABLE by fixed index; in client-socket mode the
        /// title gets a bracketed suffix.
        /// </summary>
        private void SetWindowLanguage()
        {
            Title = Globals.LANGUAGE_TABLE[138];
            if (Globals.COMM_TYPE == "CLIENTSOCKET")
                Title += " [" + Globals.LANGUAGE_TABLE[149] + "]";

            OemLabel.Content = Globals.LANGUAGE_TABLE[163];
            CommLabel.Content = Globals.LANGUAGE_TABLE[134];
            LinkingLabel.Content = Globals.LANGUAGE_TABLE[140];

            // Index 0 is skipped; it holds the same button as index 1.
            for (int i = 1; i < 17; i++)
                (BTN_LIST[i]).Content = Globals.LANGUAGE_TABLE[137];

            RefreshRateLabel.Content = Globals.LANGUAGE_TABLE[143];   
            RefreshButton.Content = Globals.LANGUAGE_TABLE[39];
            CloseButton.Content = Globals.LANGUAGE_TABLE[41]; 
        }

        /// <summary>
        /// Must run after InitializeComponent, because the named controls are only assigned there.
        /// </summary>
        private void FillLists()
        {
            NDE_LABELS_LIST.Add(Wapm01num);
            NDE_LABELS_LIST.Add(Wapm01num);
            NDE_LABELS_LIST.Add(Wapm02num);
            NDE_LABELS_LIST.Add(Wapm03num);
            NDE_LABELS_LIST.Add(Wapm04num);
            NDE_LABELS_LIST.Add(Wapm05num);
            NDE_LABELS_LIST.Add(Wapm06num);
            NDE_LABELS_LIST.Add(Wapm07num);
            NDE_LABELS_LIST.Add(Wapm08num);
            NDE_LABELS_LIST.Add(Wapm09num);
            NDE_LABELS_LIST.Add(Wapm10num);
            NDE_LABELS_LIST.Add(Wapm11num);
            NDE_LABELS_LIST.Add(Wapm12num);
            NDE_LABELS_LIST.Add(Wapm13num);
            NDE_LABELS_LIST.Add(Wapm14num);
            NDE_LABELS_LIST.Add(Wapm15num);
            NDE_LABELS_LIST.Add(Wapm16num);

            OEM_LABELS_LIST.Add(Wapm01oem);
            OEM_LABELS_LIST.Add(Wapm01oem);
            OEM_LABELS_LIST.Add(Wapm02oem);
            OEM_LABELS_LIST.Add(Wapm03oem);
            OEM_LABELS_LIST.Add(Wapm04oem);
            OEM_LABELS_LIST.Add(Wapm05oem);
            OEM_LABELS_LIST.Add(Wapm06oem);
            OEM_LABELS_LIST.Add(Wapm07oem);
            OEM_LABELS_LIST.Add(Wapm08oem);
            OEM_LABELS_LIST.Add(Wapm09oem);
            OEM_LABELS_LIST.Add(Wapm10oem);
            OEM_LABELS_LIST.Add(Wapm11oem);
            OEM_LABELS_LIST.Add(Wapm12oem);
            OEM_LABELS_LIST.Add(Wapm13oem);
            OEM_LABELS_LIST.Add(Wapm14oem);
            OEM_LABELS_LIST.Add(Wapm15oem);
            OEM_LABELS_LIST.Add(Wapm16oem);

            COM_TEXTBOX_LIST.Add(Wapm01comm);
            COM_TEXTBOX_LIST.Add(Wapm01comm);
            COM_TEXTBOX_LIST.Add(Wapm02comm);
            COM_TEXTBOX_LIST.Add(Wapm03comm);
            COM_TEXTBOX_LIST.Add(Wapm04comm);
            COM_TEXTBOX_LIST.Add(Wapm05comm);
            COM_TEXTBOX_LIST.Add(Wapm06comm);
            COM_TEXTBOX_LIST.Add(Wapm07comm);
            COM_TEXTBOX_LIST.Add(Wapm08comm);
            COM_TEXTBOX_LIST.Add(Wapm09comm);
            COM_TEXTBOX_LIST.Add(Wapm10comm);
            COM_TEXTBOX_LIST.Add(Wapm11comm);
            COM_TEXTBOX_LIST.Add(Wapm12comm);
            COM_TEXTBOX_LIST.Add(Wapm13comm);
            COM_TEXTBOX_LIST.Add(Wapm14comm);
            COM_TEXTBOX_LIST.Add(Wapm15comm);
            COM_TEXTBOX_LIST.Add(Wapm16comm);

            LNK_TEXTBOX_LIST.Add(Wapm01Linking);
            LNK_TEXTBOX_LIST.Add(Wapm01Linking);
            LNK_TEXTBOX_LIST.Add(Wapm02Linking);
            LNK_TEXTBOX_LIST.Add(Wapm03Linking);
            LNK_TEXTBOX_LIST.Add(Wapm04Linking);
            LNK_TEXTBOX_LIST.Add(Wapm05Linking);
            LNK_TEXTBOX_LIST.Add(Wapm06Linking);
            LNK_TEXTBOX_LIST.Add(Wapm07Linking);
            LNK_TEXTBOX_LIST.Add(Wapm08Linking);
            LNK_TEXTBOX_LIST.Add(Wapm09Linking);
            LNK_TEXTBOX_LIST.Add(Wapm10Linking);
            LNK_TEXTBOX_LIST.Add(Wapm11Linking);
            LNK_TEXTBOX_LIST.Add(Wapm12Linking);
            LNK_TEXTBOX_LIST.Add(Wapm13Linking);
            LNK_TEXTBOX_LIST.Add(Wapm14Linking);
            LNK_TEXTBOX_LIST.Add(Wapm15Linking);
            LNK_TEXTBOX_LIST.Add(Wapm16Linking);

            BTN_LIST.Add(Wapm01Button);
            BTN_LIST.Add(Wapm01Button);
            BTN_LIST.Add(Wapm02Button);
            BTN_LIST.Add(Wapm03Button);
            BTN_LIST.Add(Wapm04Button);
            BTN_LIST.Add(Wapm05Button);
            BTN_LIST.Add(Wapm06Button);
            BTN_LIST.Add(Wapm07Button);
            BTN_LIST.Add(Wapm08Button);
            BTN_LIST.Add(Wapm09Button);
            BTN_LIST.Add(Wapm10Button);
            BTN_LIST.Add(Wapm11Button);
            BTN_LIST.Add(Wapm12Button);
            BTN_LIST.Add(Wapm13Button);
            BTN_LIST.Add(Wapm14Button);
            BTN_LIST.Add(Wapm15Button);
            BTN_LIST.Add(Wapm16Button);
        }

        /// <summary>
        /// Called from both the worker thread and RefreshButton_Click. The multicast packet targets
        /// _phyAddr with the current TNS; client-socket mode replaces it with a packet that uses a
        /// fixed destination and TNS.
        /// </summary>
        private void SenderCMD12Q()
        {
            // Clears only the colours, so a slot that stops replying shows no green until its next
            // reply arrives.
            this.Dispatcher.Invoke(new IntCallback(ResetAllFields), new object[] { 0 });

            string strPacket = "<?xml version=\"1.0\"?><MCAST-MSG><HEADER><MSGTYPE><CMD>12</CMD>" +
                "<FLAG>Q</FLAG> <ENCRYPTION>YES</ENCRYPTION></MSGTYPE>" +
                  "<SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY> </SOURCE>" +
                    "<DEST><LOG>Dev</LOG><PHY>" + _phyAddr + "</PHY> </DEST>" +
                      "<TNS>" + _strTns + "</TNS><TICKET>000000</TICKET> </HEADER><DATA></DATA> </MCAST-MSG>";

            if (Globals.COMM_TYPE == "CLIENTSOCKET")
                strPacket = "<?xml version=\"1.0\"?><MCAST-MSG><HEADER><MSGTYPE><CMD>12</CMD>" +
                "<FLAG>Q</FLAG> <ENCRYPTION>YES</ENCRYPTION></MSGTYPE>" +
                  "<SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY> </SOURCE>" +
                    "<DEST><LOG>Dev</LOG><PHY>FFFFFFFFFFFF</PHY> </DEST>" +
                      "<TNS>00000001</TNS><TICKET>000000</TICKET> </HEADER><DATA></DATA> </MCAST-MSG>";

            // Nothing is sent once the window has closed
            if (!_listening)
                return;

            // Each multicast query carries a new TNS: with _intTns at 5, this packet holds the old
            // string, then the counter becomes 6 and _strTns is rebuilt from 6. If COMM_TYPE is
            // neither value, nothing is sent.
            if (Globals.COMM_TYPE == "MULTICAST")
            {
                Globals.SendMessage(strPacket);
                _strTns = Globals.UpdateTns(++_intTns);
            }

            else if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                // Exceptions from the client-socket send are ignored, and the TNS does not advance
                // in this mode.
                try { DevCfgGlobals.SendMessage(strPacket); }
                catch { }
            }
        }

        private void UpdateWindowState(bool b)
        {
            IsEnabled = b;
        }

        /// <summary>
        /// Whole seconds taken from DateTime.Now.Ticks, reduced modulo int.MaxValue to fit an int;
        /// callers use only the difference between two calls.
        /// </summary>
        private int GetTicks()
        {
            return (int)((DateTime.Now.Ticks / TimeSpan.TicksPerSecond) % int.MaxValue);
        }

        private void RefreshTimeoutErrorMsg()
        {
            ReselectDevice wndw = new ReselectDevice(3);
            wndw.Owner = this;
            wndw.ShowDialog();
        }

        /// <summary>
        /// A reply clears _refreshTime to -1 in CMD_12_R. If none comes within 10 seconds, this
        /// shows the error dialog and re-enables the window. Example: _refreshTime 1000 and now
        /// 1011 gives diff 11, which is over 10, so it fires.
        /// </summary>
        private void CheckManualRefreshTimeout()
        {
            int diff;
            // Computed even when _refreshTime is -1; the >= 0 test below keeps that value from
            // counting.
            diff = Math.Abs(_refreshTime - GetTicks());

            if (_refreshTime >= 0 && diff > 10)
            {
                // Dispatcher.Invoke blocks the worker until the modal dialog closes, so no packets
                // are handled in the meantime.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new VoidCallback(RefreshTimeoutErrorMsg));
                this.Dispatcher.Invoke(new BooleanCallback(UpdateWindowState), true);
                _refreshTime = -1;
                // The periodic queries resume
                _refreshBtnClicked = false;
            }
        }

        /// <summary>
        /// Each pass of about 25 ms handles at most one queued packet. It then waits out _pause,
        /// sends the periodic query when due and checks the manual-refresh timeout.
        /// </summary>
        private void PacketProcessor()
        {
            Globals.LogTimestamp("WapmConfiguration->PacketProcessor() started");
            // Second at which the last query was sent, used to time the periodic query.
            long ticks = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);
            bool bIni = true;

            while (_listening)
            {
                // The first pass queries at once instead of waiting _refreshRate seconds.
                if (bIni)
                {
                    SenderCMD12Q();
                    bIni = false;
                }

                if (Globals.COMM_TYPE == "MULTICAST")
                {
                    if (Globals.PACKETQUEUE.Count > 0)
                    {
                        try
                        {
                            // The packet is removed before XmlParser runs, so one that makes it
                            // throw is dropped.
                            XmlParser(Globals.PACKETQUEUE.Dequeue());
                        }
                        catch { }
                    }
                }

                else if (Globals.COMM_TYPE == "CLIENTSOCKET")
                {
                    if (ClientGlobals.PACKETQUEUE.Count > 0)
                    {
                        try
                        {
                            XmlParser(ClientGlobals.PACKETQUEUE.Dequeue());
                        }
                        catch { }
                    }
                }

                // _pause is set on the UI thread by NdeLockLinkingWindow. The loop stops here,
                // after dequeuing, so at most one packet is handled in the pass where the pause
                // begins.
                while (_pause)
                    Thread.Sleep(50);

                // While a manual refresh is pending, ticks keeps moving, so the periodic query is
                // held back. With a rate of 5 and the flag clearing at second 100, the next
                // periodic query goes out at 105.
                if (_refreshBtnClicked)
                    ticks = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);

                // Example: last query at 100, rate 5, now 105 gives 5 >= 5, so a query is sent and
                // ticks becomes 105.
                if ((DateTime.Now.Ticks / TimeSpan.TicksPerSecond) - ticks >= _refreshRate)
                {
                    SenderCMD12Q();
                    ticks = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);
                }

                CheckManualRefreshTimeout();
                
                Thread.Sleep(25);
            }
            Globals.LogTimestamp("WapmConfiguration->PacketProcessor() ended");
        }

        /// <summary>
        /// Decrypts the packet, then reads CMD, FLAG and the first PHY after them. In the layout
        /// that SenderCMD12Q builds, that PHY is the one inside SOURCE.
        /// </summary>
        private void XmlParser(string packet)
        {
            packet = Globals.DecryptionHandler(packet);

            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(packet)))
                {
                    reader.ReadToFollowing("CMD");
                    // ReadElementContentAsString leaves the reader on the node after the closing
                    // tag; on failure the field becomes "N/A".
                    try { _cmd = reader.ReadElementContentAsString(); }
                    catch { _cmd = "N/A"; }

                    // On a node with no attributes this call does not move the reader, so the next
                    // read takes the element right after CMD, which is FLAG in this layout.
                    reader.MoveToNextAttribute();
                    try { _flag = reader.ReadElementContentAsString(); }
                    catch { _flag = "N/A"; }

                    reader.ReadToFollowing("PHY");
                    try { _replyPhyAddr = reader.ReadElementContentAsString(); }
                    catch { _replyPhyAddr = "N/A"; }

                    // Packets from other addresses are dropped, except command 01 with flag R,
                    // whose decrypted text is added to Globals.AUTOREFRESHLIST.
                    if (_replyPhyAddr != _phyAddr)
                    {
                        if(_cmd == "01" && _flag == "R")
                            Globals.AUTOREFRESHLIST.Add(packet);
                        return;
                    }

                    if (_cmd == "12" && _flag == "R" && _replyPhyAddr == _phyAddr)
                        CMD_12_R(packet);
                }
            }
            catch { }
        }

        /// <summary>
        /// Paints the number labels of slots inside the inclusive range black. With low 3 and high
        /// 6, labels 03 to 06 turn black and the rest keep their Foreground. It runs only from the
        /// constructor.
        /// </summary>
        private void UpdateNumLabels()
        {
            SolidColorBrush _brushBlack = new SolidColorBrush(Colors.Black);

            if (1 >= _low && 1 <= _high)
                Wapm01num.Foreground = _brushBlack;

            if (2 >= _low && 2 <= _high)
                Wapm02num.Foreground = _brushBlack;

            if (3 >= _low && 3 <= _high)
                Wapm03num.Foreground = _brushBlack;

            if (4 >= _low && 4 <= _high)
                Wapm04num.Foreground = _brushBlack;

            if (5 >= _low && 5 <= _high)
                Wapm05num.Foreground = _brushBlack;

            if (6 >= _low && 6 <= _high)
                Wapm06num.Foreground = _brushBlack;

            if (7 >= _low && 7 <= _high)
                Wapm07num.Foreground = _brushBlack;

            if (8 >= _low && 8 <= _high)
                Wapm08num.Foreground = _brushBlack;

            if (9 >= _low && 9 <= _high)
                Wapm09num.Foreground = _brushBlack;

            if (10 >= _low && 10 <= _high)
                Wapm10num.Foreground = _brushBlack;

            if (11 >= _low && 11 <= _high)
                Wapm11num.Foreground = _brushBlack;

            if (12 >= _low && 12 <= _high)
                Wapm12num.Foreground = _brushBlack;

            if (13 >= _low && 13 <= _high)
                Wapm13num.Foreground = _brushBlack;

            if (14 >= _low && 14 <= _high)
                Wapm14num.Foreground = _brushBlack;

            if (15 >= _low && 15 <= _high)
                Wapm15num.Foreground = _brushBlack;

            if (16 >= _low && 16 <= _high)
                Wapm16num.Foreground = _brushBlack;
        }

        /// <summary>
        /// Handles a reply: re-enables the window and clears the manual-refresh state, so the
        /// timeout cannot fire and periodic queries resume. It then reads COUNT and the element
        /// after it as '|'-separated tuples.
        /// </summary>
        private void CMD_12_R(string packet)
        {
            this.Dispatcher.Invoke(new BooleanCallback(UpdateWindowState), true);

            _refreshTime = -1;
            _refreshBtnClicked = false;

            using (XmlReader reader = XmlReader.Create(new StringReader(packet)))
            {
                reader.ReadToFollowing("COUNT");
                // If COUNT does not parse, _wapmCount keeps its previous value.
                try { _wapmCount = Int32.Parse(reader.ReadElementContentAsString()); }
                catch { }
                // As in XmlParser, the reader stays in place, so the next read takes the element
                // that follows COUNT.
                reader.MoveToNextAttribute();

                string data = reader.ReadElementContentAsString();

                string[] tuples = data.Split('|');

                // COUNT, not the number of tuples, decides how many entries are read. An exception
                // from a short list or a bad tuple reaches XmlParser's catch, and the rest of the
                // packet is skipped.
                for (int entry = 0; entry < _wapmCount; entry++)
                {
                    // Six '.'-separated fields: channel, gateway, comm flag, slot number, linking
                    // flag and OEM text. Example: "2.1.1.5.0.?" on channel "2", gateway "1" turns
                    // slot 5's comm box green and sets its OEM label to LANGUAGE_TABLE[164].
                    string[] tuple = tuples[entry].Split('.');

                    _channel = tuple[0];
                    _pim = tuple[1];
                    _comm = tuple[2] == "1";
                    _wapm = tuple[3];
                    _linking = tuple[4] == "1";
                    _oem = tuple[5] == "?" ? Globals.LANGUAGE_TABLE[164] : tuple[5];
                    if (_thisChannel == _channel && _thisPim == _pim)
                        this.Dispatcher.Invoke(new IntCallback(UpdateWapmLabels), Int32.Parse(_wapm));
                }
            }
        }

        private void UpdateRefreshRateTextbox(int i)
        {
            RefreshTextBox.Text = i.ToString();
        }

        /// <summary>
        /// Writes the box text as the only line of the file; IO errors are ignored. Called on close
        /// and after each arrow click.
        /// </summary>
        private void SaveRefreshRate()
        {
            try
            {
                StreamWriter sw = new StreamWriter(Globals.INSTALL_PATH + "Initializations\\NdeRefreshRate.ini");
                sw.WriteLine(RefreshTextBox.Text);
                sw.Close();
            }
            catch { }
        }

        /// <summary>
        /// Reads the first line of the refresh-rate file. If the file is missing or unreadable, or
        /// its text is not a number, both the box and _refreshRate are set to 5 seconds.
        /// </summary>
        private void LoadRefreshRate()
        {
            string temp = "5";
            try
            {
                StreamReader sr = new StreamReader(Globals.INSTALL_PATH + "Initializations\\NdeRefreshRate.ini");
                temp = sr.ReadLine();
                sr.Close();
                RefreshTextBox.Text = temp;
                // Any integer is accepted here, unlike the arrow buttons, which stay within 2 to
                // 10; a file holding 30 gives a 30-second rate.
                _refreshRate = Int32.Parse(temp);
            }
            catch
            {
                RefreshTextBox.Text = "5";
                _refreshRate = 5;
            }
        }

        /// <summary>
        /// Opens the modal dialog for one slot. The worker is paused while it is open, and
        /// afterwards the refresh rate is reloaded from the file.
        /// </summary>
        private void NdeLockLinkingWindow(string nde, string oem)
        {
            // Set before the dialog so the worker stops at its pause check.
            _pause = true;
            NdeLockLinking wndw = new NdeLockLinking(_thisChannel, _thisPim, nde,
                _phyAddr, _strTns, oem);
            wndw.Owner = this;
            Thread.Sleep(20);
            // ShowDialog blocks the UI thread until the dialog closes.
            wndw.ShowDialog();
            _pause = false;
            LoadRefreshRate();
            Thread.Sleep(50);
        }

        /// <summary>
        /// Order matters: the controls must exist before FillLists, and LoadRefreshRate sets the
        /// box that the next line parses. low, high and tns go through Int32.Parse, so a
        /// non-numeric value throws from the constructor.
        /// </summary>
        public WapmConfiguration(string low, string high, string channel, string pim, string phyAddr, string tns, int boardType)
        {
            InitializeComponent();
            FillLists();
            SetWindowLanguage();
            LoadRefreshRate();
            _refreshRate = Int32.Parse(RefreshTextBox.Text);

            _PACKETPROCESSOR = new Thread(PacketProcessor);
            _PACKETPROCESSOR.IsBackground = true;
            _PACKETPROCESSOR.Start();

            _low = Int32.Parse(low);
            _high = Int32.Parse(high);

            _thisChannel = channel;
            _thisPim = pim;
            _phyAddr = phyAddr;
            _intTns = Int32.Parse(tns);
            _strTns = tns;
            _boardType = boardType;

            ChannelPimHeaderLabel.Content = Globals.LANGUAGE_TABLE[133] + " " + _thisChannel + "  GW " + _thisPim;

            UpdateNumLabels();
        }

        /// <summary>
        /// Clearing _listening ends the worker loop and stops further queries; the current rate is
        /// then saved.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Globals.LogTimestamp("WapmConfiguration->OnClosed()");
            _listening = false;
            SaveRefreshRate();
            base.OnClosed(e);
        }

        /// <summary>
        /// The body is empty and base.OnClosing is not called, so the Closing event is not raised
        /// to subscribers.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Passes a plain text string to Globals.SendMessage whatever COMM_TYPE is.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            _listening = false;
            Globals.SendMessage("Closing WapmConfiguration()");
            Close();
        }

        /// <summary>
        /// Each slot handler passes its slot number as a string and the current text of that slot's
        /// OEM label.
        /// </summary>
        private void Wapm01Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("1", Wapm01oem.Content.ToString());
        }

        private void Wapm02Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("2", Wapm02oem.Content.ToString());
        }

        private void Wapm03Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("3", Wapm03oem.Content.ToString());
        }

        private void Wapm04Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("4", Wapm04oem.Content.ToString());
        }

        private void Wapm05Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("5", Wapm05oem.Content.ToString());
        }

        private void Wapm06Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("6", Wapm06oem.Content.ToString());
        }

        private void Wapm07Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("7", Wapm07oem.Content.ToString());
        }

        private void Wapm08Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("8", Wapm08oem.Content.ToString());
        }

        private void Wapm09Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("9", Wapm09oem.Content.ToString());
        }

        private void Wapm10Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("10", Wapm10oem.Content.ToString());
        }

        private void Wapm11Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("11", Wapm11oem.Content.ToString());
        }

        private void Wapm12Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("12", Wapm12oem.Content.ToString());
        }

        private void Wapm13Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("13", Wapm13oem.Content.ToString());
        }

        private void Wapm14Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("14", Wapm14oem.Content.ToString());
        }

        private void Wapm15Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("15", Wapm15oem.Content.ToString());
        }

        private void Wapm16Button_Click(object sender, RoutedEventArgs e)
        {
            NdeLockLinkingWindow("16", Wapm16oem.Content.ToString());
        }

        /// <summary>
        /// Disables the whole window until a reply or the 10-second timeout. ResetAllFields(1) also
        /// blanks the OEM labels, and the flag holds back the periodic query.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;
            this.Dispatcher.Invoke(new IntCallback(ResetAllFields), new object[] { 1 });
            _refreshBtnClicked = true;
            _refreshTime = GetTicks(); // Used for timeout on manual refresh
            SenderCMD12Q();
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Lowers the rate by one but not below 2: 3 becomes 2, and 2 stays. A file value of 30
            // becomes 29. The rate is then read back from the box and saved.
            int temp = Int32.Parse(RefreshTextBox.Text);
            if (temp > 2)
                RefreshTextBox.Dispatcher.Invoke(new IntCallback(UpdateRefreshRateTextbox), --temp);
            _refreshRate = Int32.Parse(RefreshTextBox.Text);        
            SaveRefreshRate();
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            // Raises the rate by one but not above 10: 9 becomes 10, and 10 stays. A file value of
            // 30 stays 30.
            int temp = Int32.Parse(RefreshTextBox.Text);
            if (temp < 10)
                RefreshTextBox.Dispatcher.Invoke(new IntCallback(UpdateRefreshRateTextbox), ++temp);
            _refreshRate = Int32.Parse(RefreshTextBox.Text);
            SaveRefreshRate();
        }
    }
}
