/*
 * Shows a window that polls one device for the comm and link status of a channel, pim and nde, and
 * lets the user link or unlink it. A background thread (PacketProcessor) reads the packet queue
 * for the active Globals.COMM_TYPE. It parses replies, sends periodic CMD 12 Q polls and runs the
 * countdown after a link command. Every UI change from that thread goes through Dispatcher.Invoke,
 * and the volatile fields are the state it shares with the UI handlers. Link and Refresh send a
 * poll and disable the window until a matching CMD 12 R reply or a 10-second check re-enables it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Xml;
using System.IO;

namespace CALRILIO
{
    public partial class NdeLockLinking : Window
    {
        /// <summary>
        /// Numeric transaction number. In MULTICAST mode each send increments it, and _strTns is
        /// rebuilt from it by Globals.UpdateTns.
        /// </summary>
        volatile int                    _intTns;
        volatile int                    _timeoutLen;
        volatile int                    _timeoutTimer;
        volatile int                    _refreshRate;
        /// <summary>
        /// -1 means no manual refresh is pending; otherwise it holds the GetTicks second at which
        /// Link or Refresh was clicked.
        /// </summary>
        volatile int                    _refreshTime = -1;
        /// <summary>
        /// Cleared on close. This ends the PacketProcessor loop and makes SenderCMD12Q return
        /// without sending.
        /// </summary>
        volatile bool                   _listening = true;
        /// <summary>
        /// Comm state from the last matching CMD 12 R. ClearTextBoxes resets it before each poll,
        /// and AttemptLinkingMode uses it to decide whether to ask for confirmation.
        /// </summary>
        volatile bool                   _comm = false;
        /// <summary>
        /// True while the countdown after a CMD 12 S or 13 S runs. It keeps the buttons disabled
        /// and makes OnClosing refuse to close.
        /// </summary>
        volatile bool                   _timeout = false;
        /// <summary>
        /// Set by the Refresh and Link handlers. While either flag is set the automatic poll timer
        /// is held back, and _linkBtnClicked makes the next matching CMD 12 R start
        /// AttemptLinkingMode.
        /// </summary>
        volatile bool                   _refreshBtnClicked = false;
        volatile bool                   _linkBtnClicked = false;
        volatile string                 _channel;
        volatile string                 _pim;
        volatile string                 _nde;
        volatile string                 _strTns;
        volatile string                 _cmd;
        volatile string                 _flag;
        /// <summary>
        /// First PHY element after CMD in the last parsed packet; it is compared with _phyAddr to
        /// filter replies.
        /// </summary>
        volatile string                 _replyPhyAddr;
        volatile string                 _phyAddr;
        volatile string                 _lockType;
        Thread                          _PACKETPROCESSOR;

        void updatetb(string str)
        {
            tb.AppendText(str + "\n");
        }


        /// <summary>
        /// All visible text comes from Globals.LANGUAGE_TABLE by fixed index. In CLIENTSOCKET mode
        /// the title gets an extra bracketed suffix.
        /// </summary>
        void SetLanguage()
        {
            Title = Globals.LANGUAGE_TABLE[145];
            if (Globals.COMM_TYPE == "CLIENTSOCKET") Title = Title + " [" + Globals.LANGUAGE_TABLE[149] + "]";
            LockTypeLabel.Content = Globals.LANGUAGE_TABLE[42] + "  " + _lockType;
            CommLabel.Content = Globals.LANGUAGE_TABLE[134];
            LinkLabel.Content = Globals.LANGUAGE_TABLE[140];
            TimeoutLabel.Content = Globals.LANGUAGE_TABLE[144];
            RefreshRateLabel.Content = Globals.LANGUAGE_TABLE[143];
            RefreshButton.Content = Globals.LANGUAGE_TABLE[39];
            CloseButton.Content = Globals.LANGUAGE_TABLE[41];   
        }

        void UpdateTimeoutTextBox(int seconds)
        {
            TimeoutTextBox.Text = seconds.ToString();
        }
        
        void UpdateRefreshTextBox(int seconds)
        {
            RefreshTextBox.Text = seconds.ToString();
        }

        /// <summary>
        /// Resets _comm as well as the colours, so AttemptLinkingMode never acts on a comm state
        /// from before the latest poll.
        /// </summary>
        void ClearTextBoxes()
        {
            _comm = false;
            CommTextBox.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#F0F0F0");
            LinkTextBox.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#F0F0F0");
        }

        /// <summary>
        /// The timeout length is written only on close, while the refresh rate is also saved by its
        /// arrow buttons. Write errors are ignored.
        /// </summary>
        void SaveTimeoutLength()
        {
            try
            {
                StreamWriter sw = new StreamWriter(Globals.INSTALL_PATH + @"Initializations\NdeTimeoutLength.ini");
                sw.WriteLine(TimeoutTextBox.Text);
                sw.Close();
            }
            catch { }
        }

        /// <summary>
        /// Falls back to 10 only when the file cannot be opened or read. The line read is not
        /// checked, so the constructor's int.Parse is the first to parse it.
        /// </summary>
        void LoadTimeoutLength()
        {
            try
            {
                StreamReader sr = new StreamReader(Globals.INSTALL_PATH + @"Initializations\NdeTimeoutLength.ini");
                TimeoutTextBox.Text = sr.ReadLine();
                sr.Close();
            }
            catch { TimeoutTextBox.Text = "10"; }
        }

        void SaveRefreshRate()
        {
            try
            {
                StreamWriter sw = new StreamWriter(Globals.INSTALL_PATH + @"Initializations\NdeRefreshRate.ini");
                sw.WriteLine(RefreshTextBox.Text);
                sw.Close();
            }
            catch { }
        }

        /// <summary>
        /// A missing file, an empty file (ReadLine returns null) or a non-numeric line all end in
        /// the catch, which sets both the text box and _refreshRate to 5.
        /// </summary>
        void LoadRefreshRate()
        {
            string rate = "5";
            try
            {
                StreamReader sr = new StreamReader(Globals.INSTALL_PATH + @"Initializations\NdeRefreshRate.ini");
                rate = sr.ReadLine();
                sr.Close();
                RefreshTextBox.Text = rate;
                _refreshRate = int.Parse(rate);
            }
            catch
            {
                RefreshTextBox.Text = "5";
                _refreshRate = 5;
            }
        }

        /// <summary>
        /// Called on every loop pass while _timeout holds, so the buttons stay disabled for the
        /// whole countdown.
        /// </summary>
        void DisableForTimeout()
        {
            TimeoutLeftButton.IsEnabled = false;
            TimeoutRightButton.IsEnabled = false;
            LeftButton.IsEnabled = false;
            RightButton.IsEnabled = false;
            LinkButton.IsEnabled = false;
            RefreshButton.IsEnabled = false;
            CloseButton.IsEnabled = false;
        }

        void EnableForTimeout()
        {
            TimeoutLeftButton.IsEnabled = true;
            TimeoutRightButton.IsEnabled = true;
            LeftButton.IsEnabled = true;
            RightButton.IsEnabled = true;
            LinkButton.IsEnabled = true;
            RefreshButton.IsEnabled = true;
            CloseButton.IsEnabled = true;
        }

        void SetLinkButtonContent(string str)
        {
            LinkButton.Content = str;
        }

        void UpdateWindowState(bool b)
        {
            this.IsEnabled = b;
        }

        int GetTicks()
        {
            // Whole seconds, folded into int range
            return (int)((DateTime.Now.Ticks / TimeSpan.TicksPerSecond) % int.MaxValue);
        }

        void RefreshTimeoutErrorMsg()
        {
            ReselectDevice reselect = new ReselectDevice(3);
            reselect.Owner = this;
            reselect.ShowDialog();
        }

        /// <summary>
        /// Called on each PacketProcessor pass. Example: Refresh clicked at second 1000 sets
        /// _refreshTime to 1000. If no CMD 12 R has reset it by second 1011, the difference 11
        /// exceeds 10 and message 3 of ReselectDevice is shown. That dialog blocks this thread
        /// until it is dismissed, and then the window is re-enabled.
        /// </summary>
        void CheckManualRefreshTimeout()
        {
            int difference = Math.Abs(_refreshTime - GetTicks());
            if (_refreshTime >= 0 && difference > 10)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                       (VoidCallback)RefreshTimeoutErrorMsg);
                this.Dispatcher.Invoke((BooleanCallback)UpdateWindowState, true);
                // Reset after the dialog so the error is shown once per pending refresh; polling
                // resumes and no later reply acts on the timed-out Link.
                _refreshTime = -1;
                _refreshBtnClicked = false;
                _linkBtnClicked = false;
            }
        }

        /// <summary>
        /// Runs on the background thread until _listening is cleared, one pass about every 25 ms.
        /// Each pass handles at most one queued packet, advances the countdown, sends a periodic
        /// poll if one is due and checks the manual refresh deadline.
        /// </summary>
        void PacketProcessor()
        {
            Globals.LogTimestamp("NdeLockLinking->PacketProcessor() started");
            // timer holds the countdown seconds left. It is reloaded from _timeoutLen whenever no
            // countdown runs, so a changed timeout applies from the next countdown.
            long timer = _timeoutLen;
            long tempTicks = 0;
            long refreshTicks = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
            while (_listening)
            {
                // Only the queue matching Globals.COMM_TYPE is read; packets in the other queue
                // stay where they are.
                if (Globals.COMM_TYPE == "MULTICAST")
                {
                    if (Globals.PACKETQUEUE.Count > 0)
                    {
                        try
                        {
                            // Dequeued before parsing: a packet that makes it throw is dropped.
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
                try
                {
                    if (_timeout)
                    {
                        this.Dispatcher.Invoke((VoidCallback)DisableForTimeout);
                        // The link button shows the seconds left; UpdateTextBoxes leaves its text
                        // alone while _timeout is set.
                        this.Dispatcher.Invoke((StringCallback)SetLinkButtonContent, timer.ToString());
                        // Ticks / 1000000 counts tenths of a second, since a tick is 100 ns. A
                        // difference over 10 therefore means at least 1.1 s has passed before
                        // timer drops by one, so a timer of 10 lasts about 11 s.
                        if ((DateTime.Now.Ticks / 1000000 - tempTicks) > 10)
                        {
                            timer--;
                            tempTicks = DateTime.Now.Ticks / 1000000;
                        }

                        // At zero the buttons come back and a CMD 12 Q reads the new status. The
                        // next pass takes the else branch and reloads timer.
                        if (timer == 0)
                        {
                            _timeout = false;
                            this.Dispatcher.Invoke((VoidCallback)EnableForTimeout);
                            SenderCMD12Q();
                        }
                    }
                    else
                    {
                        timer = _timeoutLen;
                        tempTicks = DateTime.Now.Ticks / 1000000;
                    }
                }
                catch { }

                // While a manual Refresh or Link is pending, refreshTicks is pushed forward on
                // every pass, so no automatic poll interleaves with it.
                if (_refreshBtnClicked || _linkBtnClicked) refreshTicks = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
                try
                {
                    // Ticks / TicksPerSecond is whole seconds. With _refreshRate 5, a poll goes out
                    // every 5 seconds.
                    if ((DateTime.Now.Ticks / TimeSpan.TicksPerSecond - refreshTicks) >= _refreshRate)
                    {
                        // The status boxes are cleared before polling, so they stay grey until a
                        // reply paints them.
                        this.Dispatcher.Invoke((VoidCallback)ClearTextBoxes);
                        SenderCMD12Q();
                        refreshTicks = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
                    }
                }
                catch { }
                CheckManualRefreshTimeout();
                Thread.Sleep(25);
            }
            Globals.LogTimestamp("NdeLockLinking->PacketProcessor() ended");
        }

        /// <summary>
        /// Runs on the UI thread through the Dispatcher; green means the reply reported 1 for that
        /// field. The link button text toggles between LANGUAGE_TABLE[142] when linked and [141]
        /// when not. AttemptLinkingMode and OnClosed read that text back as the link state.
        /// </summary>
        void UpdateTextBoxes(bool comm, bool link)
        {
            if (comm)
            {
                _comm = true;
                CommTextBox.Background = new SolidColorBrush(Colors.Green);
            }
            else
            {
                _comm = false;
                CommTextBox.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#F0F0F0");
            }
            if (link)
            {
                if(!_timeout)LinkButton.Content = Globals.LANGUAGE_TABLE[142];
                LinkTextBox.Background = new SolidColorBrush(Colors.Green);
            }
            else
            {
                if(!_timeout)LinkButton.Content = Globals.LANGUAGE_TABLE[141];
                LinkTextBox.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#F0F0F0");
            }
            RefreshStatusTextBox.Text = Globals.LANGUAGE_TABLE[146] + " " + string.Format("{0:h:mm:ss tt}", DateTime.Now);
        }

        /// <summary>
        /// Invoked on the UI thread from CMD_12_R after a Link click, so the status it reads is
        /// fresh. Clearing _linkBtnClicked first makes it run once per click.
        /// </summary>
        void AttemptLinkingMode()
        {
            _linkBtnClicked = false;
            // Text [141] means not linked, so a CMD 12 S is sent; any other text sends CMD 13 S.
            // Both sends set _timeout first, which starts the countdown.
            if (LinkButton.Content.ToString() == Globals.LANGUAGE_TABLE[141])
            {
                // With comm reported, the user must confirm in NdeLinkingConfirmation. The command
                // is sent only if NdeGlobals.LINK is true afterwards, and LINK is then reset so
                // the next attempt needs a new confirmation. Without comm the command is sent with
                // no confirmation.
                if(_comm)
                {
                    NdeLinkingConfirmation cfm = new NdeLinkingConfirmation(_channel, _pim, _nde, _lockType);
                    cfm.Owner = this;
                    cfm.ShowDialog();
                    Thread.Sleep(100);
                    if (NdeGlobals.LINK == true)
                    {
                        _timeout = true;
                        SenderCMD12S();
                        NdeGlobals.LINK = false;
                    }
                }
                else
                {
                    _timeout = true;
                    SenderCMD12S();
                }
            }
            else
            {
                _timeout = true;
                SenderCMD13S();
            }

        }


        /// <summary>
        /// In MULTICAST mode the poll goes to _phyAddr with the current TNS, and _intTns advances
        /// after the send, so the next message carries Globals.UpdateTns of the incremented value.
        /// In CLIENTSOCKET mode the destination is all F and TNS is fixed at 00000001. The counter
        /// is then left unchanged, and send exceptions are swallowed.
        /// </summary>
        void SenderCMD12Q()
        {
            string message = @"<?xml version=""1.0""?><MCAST-MSG><HEADER><MSGTYPE><CMD>12</CMD><FLAG>Q</FLAG>" +
                    @"<ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY> </SOURCE>" +
                    @"<DEST><LOG>Dev</LOG><PHY>" + _phyAddr + @"</PHY> </DEST><TNS>" + _strTns +
                    @"</TNS><TICKET>000000</TICKET> </HEADER><DATA></DATA> </MCAST-MSG>";
            if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                message = @"<?xml version=""1.0""?><MCAST-MSG><HEADER><MSGTYPE><CMD>12</CMD><FLAG>Q</FLAG>" +
                    @" <ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY> </SOURCE>" +
                    @"<DEST><LOG>Dev</LOG><PHY>FFFFFFFFFFFF</PHY> </DEST><TNS>00000001</TNS>" +
                    @"<TICKET>000000</TICKET> </HEADER><DATA></DATA> </MCAST-MSG>";
            }

            // Nothing is sent once the window has closed
            if (!_listening) return;

            if (Globals.COMM_TYPE == "MULTICAST")
            {
                Globals.SendMessage(message);
                _strTns = Globals.UpdateTns(++_intTns);
            }
            else if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                try
                {
                    DevCfgGlobals.SendMessage(message);
                }
                catch { }
            }
        }


        /// <summary>
        /// Same framing as SenderCMD12Q, with a DATA block holding the channel, the pim and the nde
        /// (as WAPM). It has no _listening check, so it also sends after close.
        /// </summary>
        void SenderCMD12S()
        {
            string message = @"<?xml version=""1.0""?><MCAST-MSG><HEADER><MSGTYPE><CMD>12</CMD><FLAG>S</FLAG>" +
                    @" <ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY> </SOURCE>" +
                    @"<DEST><LOG>Dev</LOG><PHY>" + _phyAddr + @"</PHY> </DEST><TNS>" + _strTns +
                    @"</TNS><TICKET>000000</TICKET> </HEADER><DATA><CHANNEL>" + _channel + @"</CHANNEL><PIM>" +  _pim +
                    @"</PIM><WAPM>" + _nde + @"</WAPM></DATA> </MCAST-MSG>";
            if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                message = @"<?xml version=""1.0""?><MCAST-MSG><HEADER><MSGTYPE><CMD>12</CMD><FLAG>S</FLAG>" +
                    @" <ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY> </SOURCE>" +
                    @"<DEST><LOG>Dev</LOG><PHY>FFFFFFFFFFFF</PHY> </DEST><TNS>00000001</TNS>" +
                    @"<TICKET>000000</TICKET> </HEADER><DATA><CHANNEL>" + _channel + @"</CHANNEL><PIM>" + _pim +
                    @"</PIM><WAPM>" + _nde + @"</WAPM></DATA> </MCAST-MSG>";
            }

            if (Globals.COMM_TYPE == "MULTICAST")
            {
                Globals.SendMessage(message);
                _strTns = Globals.UpdateTns(++_intTns);
            }
            else if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                try
                {
                    DevCfgGlobals.SendMessage(message);
                }
                catch { }
            }
        }


        /// <summary>
        /// CMD 13 counterpart of SenderCMD12S with the same DATA block. OnClosed relies on it
        /// sending after _listening is false.
        /// </summary>
        void SenderCMD13S()
        {
            string message = @"<?xml version=""1.0""?><MCAST-MSG><HEADER><MSGTYPE><CMD>13</CMD><FLAG>S</FLAG>" +
                    @" <ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY> </SOURCE>" +
                    @"<DEST><LOG>Dev</LOG><PHY>" + _phyAddr + @"</PHY> </DEST><TNS>" + _strTns +
                    @"</TNS><TICKET>000000</TICKET> </HEADER><DATA><CHANNEL>" + _channel + @"</CHANNEL><PIM>" + _pim +
                    @"</PIM><WAPM>" + _nde + @"</WAPM></DATA> </MCAST-MSG>";
            if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                message = @"<?xml version=""1.0""?><MCAST-MSG><HEADER><MSGTYPE><CMD>13</CMD><FLAG>S</FLAG>" +
                    @" <ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY> </SOURCE>" +
                    @"<DEST><LOG>Dev</LOG><PHY>FFFFFFFFFFFF</PHY> </DEST><TNS>00000001</TNS>" +
                    @"<TICKET>000000</TICKET> </HEADER><DATA><CHANNEL>" + _channel + @"</CHANNEL><PIM>" + _pim +
                    @"</PIM><WAPM>" + _nde + @"</WAPM></DATA> </MCAST-MSG>";
            }

            if (Globals.COMM_TYPE == "MULTICAST")
            {
                Globals.SendMessage(message);
                _strTns = Globals.UpdateTns(++_intTns);
            }
            else if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                try
                {
                    DevCfgGlobals.SendMessage(message);
                }
                catch { }
            }
        }

        /// <summary>
        /// Decrypts the packet first, then reads CMD, the element that follows it as the flag, and
        /// the first PHY after that. Any piece that cannot be read becomes N/A.
        /// </summary>
        void XmlParser(string packet)
        {
            packet = Globals.DecryptionHandler(packet);
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(packet)))
                {
                    reader.ReadToFollowing("CMD");
                    try { _cmd = reader.ReadElementContentAsString(); }
                    catch { _cmd = "N/A"; }
                    // MoveToNextAttribute does not leave an element that has no attributes.
                    // Reading CMD has already moved the reader to the next node, so _flag comes
                    // from whatever element directly follows CMD.
                    reader.MoveToNextAttribute();
                    try { _flag = reader.ReadElementContentAsString(); }
                    catch { _flag = "N/A"; }
                    reader.ReadToFollowing("PHY");
                    try { _replyPhyAddr = reader.ReadElementContentAsString(); }
                    catch { _replyPhyAddr = "N/A"; }
                    // Packets from other devices are not handled here, except CMD 01 R, which is
                    // appended to Globals.AUTOREFRESHLIST.
                    if (_replyPhyAddr != _phyAddr)
                    {
                        if(_cmd == "01" && _flag == "R") Globals.AUTOREFRESHLIST.Add(packet);
                        return;
                    }
                    // CMD 12 R carries the status list; a lowercase r reply goes to the CMD 12 or
                    // CMD 13 result reader.
                    if (_cmd == "12" && _flag == "R" && _replyPhyAddr == _phyAddr) CMD_12_R(packet);
                    else if (_cmd == "12" && _flag == "r" && _replyPhyAddr == _phyAddr) CMD_12_r(packet);
                    else if (_cmd == "13" && _flag == "r" && _replyPhyAddr == _phyAddr) CMD_13_r(packet);
                }
            }
            catch { }
        }

        /// <summary>
        /// The COUNT element gives how many '|'-separated records follow. Each record is
        /// '.'-separated as channel.pim.comm.nde.link.oem, and only the record matching this dialog's
        /// channel, pim and nde updates the display. A malformed record throws out of this method,
        /// so the window re-enable and flag resets at the end are skipped.
        /// </summary>
        void CMD_12_R(string packet)
        {
            int count = 0;
            string channel = "";
            string pim = "";
            bool comm = false;
            string nde = "";
            bool linked = false;
            string oem = "";

            using (XmlReader reader = XmlReader.Create(new StringReader(packet)))
            {
                reader.ReadToFollowing("COUNT");

                // A missing or non-numeric COUNT leaves count at 0. No record is examined then,
                // but the window is still re-enabled.
                try { count = int.Parse(reader.ReadElementContentAsString()); }
                catch { }

                reader.MoveToNextAttribute();
                string s = reader.ReadElementContentAsString();
                string[] stringSeps = s.Split('|');

                // If count exceeds the number of '|' pieces, stringSeps[i] throws, with the same
                // effect as a malformed record.
                for (int i = 0; i < count; i++)
                {
                    string temp = stringSeps[i];
                    string[] innerStringSeps = temp.Split('.');
                    channel = innerStringSeps[0];
                    pim = innerStringSeps[1];
                    comm = innerStringSeps[2] == "1";
                    nde = innerStringSeps[3];
                    linked = innerStringSeps[4] == "1";
                    oem = innerStringSeps[5] == "?" ? Globals.LANGUAGE_TABLE[164] : innerStringSeps[5];

                    // Example: the record 3.2.1.5.0.? on a dialog for channel 3, pim 2, nde 5
                    // paints comm green and link grey.
                    if (channel == _channel && pim == _pim && nde == _nde)
                    {
                        this.Dispatcher.Invoke((BoolBoolCallback)UpdateTextBoxes, comm, linked);
                        // Dispatcher.Invoke blocks this worker thread until AttemptLinkingMode
                        // returns, including any confirmation dialog it shows.
                        if (_linkBtnClicked) this.Dispatcher.Invoke((VoidCallback)AttemptLinkingMode);
                    }
                }
            }
            // Clearing _refreshTime and _refreshBtnClicked ends the pending manual refresh, so
            // CheckManualRefreshTimeout stays quiet and automatic polls resume. This also runs
            // when no record matched.
            this.Dispatcher.Invoke((BooleanCallback)UpdateWindowState, true);
            _refreshTime = -1;
            _refreshBtnClicked = false;
        }

        /// <summary>
        /// Reads CMD-RESULT from the reply and keeps an empty string when the element cannot be
        /// read.
        /// </summary>
        void CMD_12_r(string packet)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(packet)))
            {
                string result = "";
                reader.ReadToFollowing("CMD-RESULT");
                try
                {
                    result = reader.ReadElementContentAsString();
                }
                catch { }
                if (result == "OK") { }
            }
        }

        void CMD_13_r(string packet)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(packet)))
            {
                string result = "";
                reader.ReadToFollowing("CMD-RESULT");
                try
                {
                    result = reader.ReadElementContentAsString();
                }
                catch { }
                if (result == "OK") { }
            }
        }

        /// <summary>
        /// tns must be numeric, or int.Parse throws before the window opens. Settings load before
        /// the worker thread starts, because PacketProcessor reads _timeoutLen and _refreshRate on
        /// its first pass. The first CMD 12 Q goes out at once.
        /// </summary>
        public NdeLockLinking(string channel, string pim, string nde, string phyAddr, string tns, string lockType)
        {
            InitializeComponent();

            _channel = channel;
            _pim = pim;
            _nde = nde;
            _phyAddr = phyAddr;
            _strTns = tns;
            _intTns = int.Parse(tns);
            _lockType = lockType;

            SetLanguage();

            LoadTimeoutLength();
            LoadRefreshRate();
            // _refreshRate is parsed again from the text box, which LoadRefreshRate left numeric.
            _refreshRate = int.Parse(RefreshTextBox.Text);

            // Needs a numeric saved value, since LoadTimeoutLength does not check what it read.
            _timeoutLen = int.Parse(TimeoutTextBox.Text);
            _timeoutTimer = int.Parse(TimeoutTextBox.Text);

            _PACKETPROCESSOR = new Thread(PacketProcessor);
            _PACKETPROCESSOR.IsBackground = true;
            _PACKETPROCESSOR.Start();

            SenderCMD12Q();

            MainLabel.Content = Globals.LANGUAGE_TABLE[133] + " " + channel + "   GW " + pim + "   " + Globals.LANGUAGE_TABLE[188] + " " + nde;
        }

        /// <summary>
        /// _listening is cleared so the worker loop ends and SenderCMD12Q stops sending. If the
        /// link button still shows the linked text [142], a CMD 13 S is sent on the way out.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Globals.LogTimestamp("NdeLockLinking->OnClosed()");
            base.OnClosed(e);
            _listening = false;

            Globals.SendMessage("Closing WapmConfiguration()");
            SaveTimeoutLength();
            SaveRefreshRate();

            try
            {
                if (LinkButton.Content.ToString() == Globals.LANGUAGE_TABLE[142])
                    SenderCMD13S();
            }
            catch { };
        }

        /// <summary>
        /// Close is refused during the countdown. CloseButton is already disabled then, so this
        /// refusal covers closing by other means.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // prevent closing if timeout is active
            e.Cancel = _timeout;
        }

        /// <summary>
        /// The arrows keep the timeout between 15 and 30: left lowers it only above 15, and right
        /// raises it only below 30. For example, at 15 a left click leaves 15. The new value
        /// applies from the next countdown.
        /// </summary>
        private void TimeoutLeftButton_Click(object sender, RoutedEventArgs e)
        {
            int timeout = int.Parse(TimeoutTextBox.Text);
            if (timeout > 15) TimeoutTextBox.Dispatcher.Invoke((IntCallback)UpdateTimeoutTextBox, timeout - 1);
            _timeoutLen = int.Parse(TimeoutTextBox.Text);
            _timeoutTimer = int.Parse(TimeoutTextBox.Text);
        }

        private void TimeoutRightButton_Click(object sender, RoutedEventArgs e)
        {
            int timeout = int.Parse(TimeoutTextBox.Text);
            if (timeout < 30) TimeoutTextBox.Dispatcher.Invoke((IntCallback)UpdateTimeoutTextBox, timeout + 1);
            _timeoutLen = int.Parse(TimeoutTextBox.Text);
            _timeoutTimer = int.Parse(TimeoutTextBox.Text);
        }

        /// <summary>
        /// The refresh rate arrows keep 2 to 10 seconds in the same way and save the value at once.
        /// PacketProcessor uses the new _refreshRate on its next pass.
        /// </summary>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            int rate = int.Parse(RefreshTextBox.Text);
            if (rate > 2) RefreshTextBox.Dispatcher.Invoke((IntCallback)UpdateRefreshTextBox, rate - 1);
            _refreshRate = int.Parse(RefreshTextBox.Text);
            SaveRefreshRate();
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            int rate = int.Parse(RefreshTextBox.Text);
            if (rate < 10) RefreshTextBox.Dispatcher.Invoke((IntCallback)UpdateRefreshTextBox, rate + 1);
            _refreshRate = int.Parse(RefreshTextBox.Text);
            SaveRefreshRate();
        }

        /// <summary>
        /// Link does not send the link command itself. It polls first and sets _linkBtnClicked, so
        /// the matching CMD 12 R runs AttemptLinkingMode with fresh status. The window stays
        /// disabled until that reply or the 10-second check re-enables it.
        /// </summary>
        private void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;
            this.Dispatcher.Invoke((VoidCallback)ClearTextBoxes);
            _linkBtnClicked = true;
            _refreshBtnClicked = true;
            _refreshTime = GetTicks();
            SenderCMD12Q();
        }

        /// <summary>
        /// Same as Link but without _linkBtnClicked: an immediate poll, with the window disabled
        /// until the reply or the timeout.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;
            this.Dispatcher.Invoke((VoidCallback)ClearTextBoxes);
            _refreshBtnClicked = true;
            _refreshTime = GetTicks();
            SenderCMD12Q();
        }

        /// <summary>
        /// Clearing _listening before Close stops polling even before OnClosed runs.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            _listening = false;
            Close();
        }
    }
}
