/*
 * Runs the device configuration window's exchange with one device, plus the UI upkeep around it.
 * DevCfgPacketProcessor and ClientPacketProcessor are polling loops. Each feeds one queued packet
 * per pass to DevCfgXmlParser, sends a command 11 status query when its poll interval passes, and
 * checks the manual refresh timeout. The SenderCMD methods build XML query messages, choose the
 * device-addressed or the fixed-address form from Globals.COMM_TYPE, and advance the shared TNS
 * counter. Flags such as _idleMode, _refreshBtnClicked, _refreshTime and _listenerReady pass state
 * between the loops and the senders, and the loops reach the UI through Dispatcher.Invoke.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Timers;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;

namespace CALRILIO
{
    /// <summary>
    /// Interaction logic for DeviceConfiguration.xaml
    /// </summary>
    public partial class DeviceConfiguration : Window
    {
        #region Global Control and Communication Methods
        /// <summary>
        /// Applies the lock state to the window. Each control set here is enabled only when
        /// unlock_device is true, and the IP, subnet and gateway octet boxes also depend on the
        /// selected configuration method. Calling it with false returns every listed control to
        /// read-only.
        /// </summary>
        private void DeviceLockHandler(bool unlock_device)
        {
            DevCfgGlobals.unlocked = unlock_device;

            // The warning text is rewritten only when DevCfgGlobals.encrypted is false; otherwise
            // the block keeps whatever text it already had.
            if (!DevCfgGlobals.encrypted)
            {
                // Entry 47 must contain at least one '.', because pieces 0 and 1 of the split
                // become two lines; any later pieces are dropped, so "A. B. C" displays "A" and "
                // B".
                string[] translation_array = Globals.LANGUAGE_TABLE[47].Split(new char[] { '.' });
                WarningTextBlock.Text = translation_array[0] + "\n" + translation_array[1];
            }

            UnlockButton.IsEnabled = unlock_device;
            EnableNewPasswordSection(unlock_device);
            LogicalNameTextbox.IsEnabled = unlock_device;
            LocationTextbox.IsEnabled = unlock_device;

            // While unlocked, selection 0 enables the static address boxes and selection 1
            // disables them. When locked, enable falls through to false. An unlocked combo with
            // any other index, such as -1 for no selection, also enables them, because the else
            // branch copies unlock_device.
            bool enable;
            if (unlock_device && MethodComboBox.SelectedIndex == 0)
                    enable = true;
                else if (unlock_device && MethodComboBox.SelectedIndex == 1)
                    enable = false;
            else // just disable all fields if no device unlocked
                enable = unlock_device;

            IpAddr1of4.IsEnabled = enable;
            IpAddr2of4.IsEnabled = enable;
            IpAddr3of4.IsEnabled = enable;
            IpAddr4of4.IsEnabled = enable;

            Subnet1of4.IsEnabled = enable;
            Subnet2of4.IsEnabled = enable;
            Subnet3of4.IsEnabled = enable;
            Subnet4of4.IsEnabled = enable;
            
            // DefaultGateway
            Gateway1of4.IsEnabled = enable;
            Gateway2of4.IsEnabled = enable;
            Gateway3of4.IsEnabled = enable;
            Gateway4of4.IsEnabled = enable;

            // The method selector and the DNS, server, clock and refresh controls follow only the
            // lock state, not the selected method.
            MethodComboBox.IsEnabled = unlock_device;
            AutoDnsRadioButton.IsEnabled = unlock_device;
            ManualDnsRadioButton.IsEnabled = unlock_device;
            ManualDnsGroupBox.IsEnabled = unlock_device;
            Method1GroupBox.IsEnabled = unlock_device;
            Method2GroupBox.IsEnabled = unlock_device;
            ServerDefaultButton.IsEnabled = unlock_device;
            SetClockGroupBox.IsEnabled = unlock_device;
            Engage_StackPanel.IsEnabled = unlock_device;
            RefreshLeftButton.IsEnabled = unlock_device;
            RefreshRightButton.IsEnabled = unlock_device;
        }

        /// <summary>
        /// Disabling the window also blocks input to all of its child controls. The worker loops
        /// call this through the Dispatcher with true to hand control back after a refresh timeout
        /// or a disconnect.
        /// </summary>
        private void UpdateWindowState(bool b)
        {
            this.IsEnabled = b;
        }

        /// <summary>
        /// The value is seconds of local time taken modulo int.MaxValue, so it lies in 0 to
        /// 2147483646 and wraps: for example, 2147483650 seconds gives 3. Only the difference
        /// between two calls has meaning, and changing the PC clock shifts it.
        /// </summary>
        private int GetTicks()
        {
            // Whole seconds, folded into int range
            return (int)((DateTime.Now.Ticks / TimeSpan.TicksPerSecond) % int.MaxValue);
        }

        /// <summary>
        /// Shows a ReselectDevice dialog constructed with 3, owned by this window. ShowDialog
        /// blocks the calling thread until the user closes the dialog.
        /// </summary>
        private void RefreshTimeoutErrorMsg()
        {
            System.Windows.Window reselect = new ReselectDevice(3);
            reselect.Owner = this;
            reselect.ShowDialog();
        }

        /// <summary>
        /// Shows a ReselectDevice dialog constructed with 4, then closes this window after the user
        /// dismisses it. Any exception from these steps is swallowed, so the caller's disconnect
        /// handling goes on.
        /// </summary>
        private void DirectIpDisconnectMsg()
        {
            try
            {
                System.Windows.Window reselect = new ReselectDevice(4);
                reselect.Owner = this;
                reselect.ShowDialog();
                this.Close();
            }
            catch { }
        }

        /// <summary>
        /// Enforces a limit of more than 10 seconds on a manual refresh, with _refreshTime compared
        /// as a GetTicks value and a negative value meaning no refresh is pending. Example:
        /// _refreshTime 5000 and GetTicks 5011 give an elapsed time of 11, so the error dialog
        /// shows, the window is re-enabled and monitoring stops. At 5010 nothing happens, because
        /// the test is strictly greater than 10.
        /// </summary>
        private void CheckManualRefreshTimeout()
        {
            // Math.Abs gives a positive difference whichever of the two values is larger.
            int elapsedTime = Math.Abs(_refreshTime - GetTicks());

            // Display ErrorMessageBox, set UpdateWindowState true, and clear -1 to stop timeout monitoring
            if (_refreshTime >= 0 && elapsedTime > 10)
            {
                // Both Invoke calls are synchronous, and the first returns only after the modal
                // dialog closes. The calling loop therefore stalls, parsing no packets, while the
                // message is on screen.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (VoidCallback)RefreshTimeoutErrorMsg);
                this.Dispatcher.Invoke(new BooleanCallback(UpdateWindowState), true);
                // Setting -1 disarms the check until _refreshTime is given a non-negative value
                // again.
                _refreshTime = -1;
                // The periodic status queries resume
                _refreshBtnClicked = false;
            }
        }

        /// <summary>
        /// Strips leading zeros but always leaves at least one character: "007" becomes "07" and
        /// then "7", "000" stops at "0", and "0" or an empty box stays as it is. Text is assigned
        /// once per removed zero, so any text-change handling on the box runs once for each step.
        /// </summary>
        private void RemoveZeroesFromOctet(TextBox tb)
        {
            while (tb.Text.Length > 1)
            {
                if (tb.Text[0] == '0')
                {
                    tb.Text = tb.Text.Substring(1);
                }
                else break;
            }
        }

        /// <summary>
        /// Normalizes 28 boxes: the IP, subnet, gateway, primary, secondary and tertiary DNS, and
        /// Method1 octets. Values are not range-checked, so "0300" becomes "300" and stays that
        /// way.
        /// </summary>
        private void RemoveZeroesFromAll()
        {
            RemoveZeroesFromOctet(IpAddr1of4);
            RemoveZeroesFromOctet(IpAddr2of4);
            RemoveZeroesFromOctet(IpAddr3of4);
            RemoveZeroesFromOctet(IpAddr4of4);

            RemoveZeroesFromOctet(Subnet1of4);
            RemoveZeroesFromOctet(Subnet2of4);
            RemoveZeroesFromOctet(Subnet3of4);
            RemoveZeroesFromOctet(Subnet4of4);

            RemoveZeroesFromOctet(Gateway1of4);
            RemoveZeroesFromOctet(Gateway2of4);
            RemoveZeroesFromOctet(Gateway3of4);
            RemoveZeroesFromOctet(Gateway4of4);

            RemoveZeroesFromOctet(DnsPrimary1of4);
            RemoveZeroesFromOctet(DnsPrimary2of4);
            RemoveZeroesFromOctet(DnsPrimary3of4);
            RemoveZeroesFromOctet(DnsPrimary4of4);

            RemoveZeroesFromOctet(DnsSecondary1of4);
            RemoveZeroesFromOctet(DnsSecondary2of4);
            RemoveZeroesFromOctet(DnsSecondary3of4);
            RemoveZeroesFromOctet(DnsSecondary4of4);

            RemoveZeroesFromOctet(DnsTertiary1of4);
            RemoveZeroesFromOctet(DnsTertiary2of4);
            RemoveZeroesFromOctet(DnsTertiary3of4);
            RemoveZeroesFromOctet(DnsTertiary4of4);

            RemoveZeroesFromOctet(Method1IpAddr1of4);
            RemoveZeroesFromOctet(Method1IpAddr2of4);
            RemoveZeroesFromOctet(Method1IpAddr3of4);
            RemoveZeroesFromOctet(Method1IpAddr4of4);
        }

        /// <summary>
        /// Returns true only for a serial number exactly nine characters long that starts with '1'.
        /// "123456789" qualifies, while "023456789" and "12345678" do not. _serialNo must be
        /// non-null, since its Length is read first.
        /// </summary>
        private bool IsRaspberryPi()
        {
            if (_serialNo.Length == 9 && _serialNo[0] == '1')
                return true;
            else
                return false;
        }
        #endregion
        
        #region Com Port Communication Methods
        /// <summary>
        /// Receive loop for the Globals.CLIENT connection. Each pass handles at most one packet
        /// from ClientGlobals.PACKETQUEUE and sleeps 50 ms only when that queue is empty, so a
        /// backlog drains without pauses.
        /// </summary>
        private void ClientPacketProcessor()
        {
            Globals.LogTimestamp("DeviceConfiguration->ClientPacketProcessor() started");

            // Start of the current poll interval in whole seconds. It moves forward after each
            // automatic query and on every pass while a manual refresh is pending.
            long cur_time_s = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);

            // Connected is re-read at the top of each pass and _shouldStop is not consulted here,
            // so only a lost connection ends this loop.
            while (Globals.CLIENT.Connected)
            {
                // Handling one packet per pass lets the idle wait, the poll timer and the timeout
                // check run between packets even under a steady stream.
                if (ClientGlobals.PACKETQUEUE.Count > 0)
                {
                    try
                    {
                        // Dequeued before parsing, so a packet that makes DevCfgXmlParser throw
                        // is dropped and does not block the ones behind it.
                        DevCfgXmlParser(ClientGlobals.PACKETQUEUE.Dequeue());
                    }
                    catch { }
                }
                else
                    Thread.Sleep(50);

                while (_idleMode) Thread.Sleep(100);

                // reset status auto-polling timer if this function just called
                if (_refreshBtnClicked) cur_time_s = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);

                // send status query if Devices Network tab exposed and auto-polling timer exceeded
                if (_ndeTabFocus && ((DateTime.Now.Ticks / TimeSpan.TicksPerSecond) - cur_time_s) >= _refreshRate)
                {
                    // Reached when the Network tab has focus and at least _refreshRate seconds
                    // have passed. With _refreshRate 5 and an interval starting at 100, the query
                    // goes out on the first pass at 105 or later. A pending manual refresh keeps
                    // resetting the start, so no automatic query is sent until _refreshBtnClicked
                    // is cleared. While _idleMode is set, the loop sleeps in 100 ms steps and does
                    // nothing else.
                    SenderCMD11Q();
                    // The interval restarts after the send returns, so time spent inside
                    // SenderCMD11Q, including its synchronous ResetAllFields call, does not count
                    // toward the next interval.
                    cur_time_s = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);
                }

                // Runs on every pass, so a manual refresh still times out when no packets arrive.
                CheckManualRefreshTimeout();
            }

            // handle if connection goes away expectedly or unexpectedly
            if (!Globals.CLIENT.Connected)
            {
                // Both calls are synchronous and run in this order: first the disconnect dialog,
                // which closes the window once dismissed, then the call that re-enables window
                // input.
                this.Dispatcher.Invoke((VoidCallback)DirectIpDisconnectMsg);
                this.Dispatcher.Invoke(new BooleanCallback(UpdateWindowState), true);
            }

            Globals.LogTimestamp("DeviceConfiguration->ClientPacketProcessor() ended");
        }
        #endregion

        #region Ethernet Communication Methods and Utilities

        /// <summary>
        /// Copies the OK button's enabled state into _wasOkButtonEnabled. It reads a WPF control
        /// property, so it has to run on the UI thread.
        /// </summary>
        private void GetOkButtonState()
        {
            if (DevCfgOkButton.IsEnabled)
                _wasOkButtonEnabled = true;
            else
                _wasOkButtonEnabled = false;
        }

        /// <summary>
        /// Loads the captions, headers and tooltips from Globals.LANGUAGE_TABLE by fixed index,
        /// then picks the time zone list file for the selected language. The table must hold
        /// entries up to index 169; a failing lookup stops the method partway, and captions
        /// assigned before it stay translated.
        /// </summary>
        private void SetDevCfgWindowLanguage()
        {
            // Tabs
            Title = Globals.LANGUAGE_TABLE[33];
            SecurityTab.Header = Globals.LANGUAGE_TABLE[86];
            GeneralTab.Header = Globals.LANGUAGE_TABLE[34];
            NetworkTab.Header = Globals.LANGUAGE_TABLE[36];
            ServerTab.Header = Globals.LANGUAGE_TABLE[37];
            ClockTab.Header = Globals.LANGUAGE_TABLE[38];

            // Buttons
            DevCfgRefreshButton.Content = Globals.LANGUAGE_TABLE[39];
            DevCfgOkButton.Content = Globals.LANGUAGE_TABLE[40];
            DevCfgCloseButton.Content = Globals.LANGUAGE_TABLE[41];

            // Security tab
            UsernameLabel.Content = Globals.LANGUAGE_TABLE[165];
            PasswordLabel.Content = Globals.LANGUAGE_TABLE[166];
            NewPasswordLabel0.Content = Globals.LANGUAGE_TABLE[167];
            NewPasswordLabel1.Content = Globals.LANGUAGE_TABLE[168];
            DeviceStatusLabel.Content = Globals.LANGUAGE_TABLE[169];
            // The password rules text is rebuilt on each call. Entry 78 replaces any old text, and
            // each rule is then appended as a new bulleted line.
            NewPwReqTextBlock.Text = Globals.LANGUAGE_TABLE[78];             
            NewPwReqTextBlock.Text += "\n■ " + Globals.LANGUAGE_TABLE[79];
            NewPwReqTextBlock.Text += "\n■ " + Globals.LANGUAGE_TABLE[80] + " (a-z)";
            NewPwReqTextBlock.Text += "\n■ " + Globals.LANGUAGE_TABLE[81] + " (A-Z)";
            NewPwReqTextBlock.Text += "\n■ " + Globals.LANGUAGE_TABLE[82] + " (0-9)";
            // Board type 1 lists '@' in the first group of special characters. Any other board
            // type moves '@' to the second group, and the two lists are otherwise identical.
            if (DevCfgGlobals.boardType == 1)
            {
                NewPwReqTextBlock.Text += "\n■ " + Globals.LANGUAGE_TABLE[83] + " ! @ # $ % ^ * ( ) _ + { } | ; ' : , . / ?";
                NewPwReqTextBlock.Text += "\n■ " + Globals.LANGUAGE_TABLE[84] + " & = [ ] < > - \\ \" ` ~";
            }
            else
            {
                NewPwReqTextBlock.Text += "\n■ " + Globals.LANGUAGE_TABLE[83] + " ! # $ % ^ * ( ) _ + { } | ; ' : , . / ?";
                NewPwReqTextBlock.Text += "\n■ " + Globals.LANGUAGE_TABLE[84] + " @ & = [ ] < > - \\ \" ` ~";
            }
            UnlockButton.ToolTip = Globals.LANGUAGE_TABLE[88];
            NewPasswordButton.ToolTip = Globals.LANGUAGE_TABLE[89];

            // General tab
            DeviceTypeLabel.Content = Globals.LANGUAGE_TABLE[42];
            SerialNumberLabel.Content = Globals.LANGUAGE_TABLE[43];
            LogicalNameLabel.Content = Globals.LANGUAGE_TABLE[44];
            LocationLabel.Content = Globals.LANGUAGE_TABLE[45];
            TimeZoneLabel.Content = Globals.LANGUAGE_TABLE[46];
            FirmwareLabel.Content = Globals.LANGUAGE_TABLE[35];

            // Network tab
            IpConfigMethLabel.Content = Globals.LANGUAGE_TABLE[50];
            ManualMethod.Content = Globals.LANGUAGE_TABLE[51];
            DhcpMethod.Content = Globals.LANGUAGE_TABLE[52];
            IpAddrLabel.Content = Globals.LANGUAGE_TABLE[53];
            SubnetMaskLabel.Content = Globals.LANGUAGE_TABLE[54];
            DefaultGatewayLabel.Content = Globals.LANGUAGE_TABLE[55];
            AutoDnsRadioButton.Content = Globals.LANGUAGE_TABLE[56];
            ManualDnsRadioButton.Content = Globals.LANGUAGE_TABLE[57];
            SearchPathLabel.Content = Globals.LANGUAGE_TABLE[58];
            DnsPrimaryLabel.Content = Globals.LANGUAGE_TABLE[59];
            DnsSecondaryLabel.Content = Globals.LANGUAGE_TABLE[60];
            DnsTertiaryLabel.Content = Globals.LANGUAGE_TABLE[61];

            // Server tab
            ServerTopLabel.Content = Globals.LANGUAGE_TABLE[62];
            Method1RadioButton.Content = Globals.LANGUAGE_TABLE[63];
            Meth1IpAddrLabel.Content = Globals.LANGUAGE_TABLE[64];
            Meth1PortLabel.Content = Globals.LANGUAGE_TABLE[65];
            Method1PcIpaddrCheckBox.Content = Globals.LANGUAGE_TABLE[66];
            Method2RadioButton.Content = Globals.LANGUAGE_TABLE[67];
            Meth2FqdnLabel.Content = Globals.LANGUAGE_TABLE[68];
            Meth2PortLabel.Content = Globals.LANGUAGE_TABLE[69];
            ServerDefaultButton.Content = Globals.LANGUAGE_TABLE[70];

            // Clock tab
            DateTimeGroupBox.Header = Globals.LANGUAGE_TABLE[71];
            SetClockRadioButton.Content = Globals.LANGUAGE_TABLE[73];
            LocalTimeZoneLabel.Content = Globals.LANGUAGE_TABLE[74];
            SyncClockToPcCheckBox.Content = Globals.LANGUAGE_TABLE[77];
            
            // Both channels share the same three captions, and all 32 Pim buttons (A and B for 1
            // through 16) share entry 137.
            Channel1CommLabel.Content = Globals.LANGUAGE_TABLE[134];
            Channel2CommLabel.Content = Globals.LANGUAGE_TABLE[134];
            Channel1LowLabel.Content = Globals.LANGUAGE_TABLE[135];
            Channel2LowLabel.Content = Globals.LANGUAGE_TABLE[135];
            Channel1HighLabel.Content = Globals.LANGUAGE_TABLE[136];
            Channel2HighLabel.Content = Globals.LANGUAGE_TABLE[136];            
            Pim01cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim02cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim03cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim04cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim05cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim06cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim07cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim08cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim09cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim10cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim11cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim12cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim13cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim14cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim15cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim16cAbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim01cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim02cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim03cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim04cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim05cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim06cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim07cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim08cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim09cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim10cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim11cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim12cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim13cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim14cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim15cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            Pim16cBbutton.Content = Globals.LANGUAGE_TABLE[137];
            RefreshRateLabel.Content = Globals.LANGUAGE_TABLE[143];
            
            // English is the default. Only PORTUGUESE, SPANISH and CHINESE, matched exactly and
            // case-sensitively, switch to another file. INSTALL_PATH is joined by plain
            // concatenation, so it has to end with a path separator.
            DevCfgGlobals.TIMEZONE_LANGUAGE_FILE = Globals.INSTALL_PATH + @"Timezones\TimezonesEnglish.txt";
            if (Globals.LANGUAGE_SELECTION == "PORTUGUESE")
                DevCfgGlobals.TIMEZONE_LANGUAGE_FILE = Globals.INSTALL_PATH + @"Timezones\TimezonesPortuguese.txt";
            else if (Globals.LANGUAGE_SELECTION == "SPANISH")
                DevCfgGlobals.TIMEZONE_LANGUAGE_FILE = Globals.INSTALL_PATH + @"Timezones\TimezonesSpanish.txt";
            else if (Globals.LANGUAGE_SELECTION == "CHINESE")
                DevCfgGlobals.TIMEZONE_LANGUAGE_FILE = Globals.INSTALL_PATH + @"Timezones\TimezonesChinese.txt";
        }

        /// <summary>
        /// Receive loop whose readiness flag the multicast senders wait for. It runs until
        /// _shouldStop becomes true, handles at most one packet from Globals.PACKETQUEUE per pass,
        /// and, unlike the client loop, sends automatic status queries whichever tab has focus.
        /// </summary>
        private void DevCfgPacketProcessor()
        {
            Globals.LogTimestamp("DeviceConfiguration->DevCfgPacketProcessor() started");

            long cur_time_s = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);

            // Clearing _shouldStop on entry discards a stop request made before the loop started.
            // Setting _listenerReady releases any multicast SenderCMD02Q, SenderCMD09Q or
            // SenderCMD11Q call that is waiting to send.
            _shouldStop = false;
            _listenerReady = true;

            while (!_shouldStop)
            {
                // Receive and process packets from Device
                if (Globals.PACKETQUEUE.Count > 0)
                {
                    // No separate sleep follows an empty queue here; the fixed pause at the end of
                    // each pass covers both cases. A packet whose parsing throws is dropped, since
                    // it has already been dequeued.
                    try
                    {
                        DevCfgXmlParser(Globals.PACKETQUEUE.Dequeue());
                    }
                    catch { }
                }

                while (_idleMode) Thread.Sleep(250);

                // reset status auto-polling timer if this function just called
                if (_refreshBtnClicked) cur_time_s = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);

                // send status query if auto-polling timer exceeded
                if (((DateTime.Now.Ticks / TimeSpan.TicksPerSecond) - cur_time_s) >= _refreshRate)
                {
                    // While _idleMode is set, the loop sleeps in 250 ms steps and neither parses
                    // nor queries. With _refreshRate 3 and an interval starting at 200, the first
                    // pass at 203 or later sends the query, and a pending manual refresh keeps
                    // pushing the start forward.
                    SenderCMD11Q();
                    cur_time_s = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);
                }

                CheckManualRefreshTimeout();

                // This 25 ms pause applies even when packets are waiting, so at most about 40
                // packets are parsed per second.
                Thread.Sleep(25);
            }

            // Cleared on exit, so a later multicast SenderCMD02Q, SenderCMD09Q or SenderCMD11Q
            // call blocks until this loop is started again.
            _listenerReady = false;

            Globals.LogTimestamp("DeviceConfiguration->DevCfgPacketProcessor() ended");
        }
        #endregion

        #region Ethernet Communication Methods and Utilities
        /// <summary>
        /// Sends command 01 with flag Q. The multicast form names the device by _physicalAddress
        /// and carries the current _strTns. The client-socket form uses the all-F address and a
        /// fixed TNS of 00000001 instead, so the counter value is not sent in that mode.
        /// </summary>
        private void SenderCMD01Q() /* General settings */
        {
            string msg = "<?xml version=\"1.0\"?>" +
                        "<MCAST-MSG>" +
                            "<HEADER>" +
                                "<MSGTYPE>" +
                                    "<CMD>01</CMD>" +
                                    "<FLAG>Q</FLAG>" +
                                    "<ENCRYPTION>YES</ENCRYPTION>" +
                                "</MSGTYPE>" +
                                "<SOURCE>" +
                                    "<LOG>Svr</LOG>" +
                                    "<PHY>000000000000</PHY>" +
                                "</SOURCE>" +
                                "<DEST>" +
                                    "<LOG>Dev</LOG>" +
                                    "<PHY>" + _physicalAddress + "</PHY>" +
                                "</DEST>" +
                                "<TNS>" + _strTns + "</TNS>" +
                                "<TICKET>000000</TICKET>" +
                            "</HEADER>" +
                            "<DATA>" +
                            "</DATA>" +
                        "</MCAST-MSG>";

            // If in CLIENTSOCKET mode, use Client packet structure that works with Raspberry Pi

            if (Globals.COMM_TYPE == "CLIENTSOCKET")
                msg = "<?xml version=\"1.0\"?>" +
                       "<MCAST-MSG>" +
                           "<HEADER>" +
                               "<MSGTYPE>" +
                                   "<CMD>01</CMD>" +
                                   "<FLAG>Q</FLAG>" +
                                   "<ENCRYPTION>YES</ENCRYPTION>" +
                               "</MSGTYPE>" +
                               "<SOURCE>" +
                                   "<LOG>Svr</LOG>" +
                                   "<PHY>000000000000</PHY>" +
                               "</SOURCE>" +
                               "<DEST>" +
                                   "<LOG>Dev</LOG>" +
                                   "<PHY>FFFFFFFFFFFF</PHY>" +
                                "</DEST>" +
                               "<TNS>00000001</TNS>" +
                               "<TICKET>000000</TICKET>" +
                           "</HEADER>" +
                           "<DATA>" +
                           "</DATA>" +
                       "</MCAST-MSG>";

            // This multicast branch sends at once without waiting for _listenerReady. In
            // client-socket mode a failed send is swallowed, and a successful one is followed by a
            // 200 ms pause. Any other COMM_TYPE sends nothing.
            if (Globals.COMM_TYPE == "MULTICAST")
            {
                Globals.SendMessage(msg);
            }
            else if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                try
                {
                    DevCfgGlobals.SendMessage(msg);
                    Thread.Sleep(200);
                }
                catch { }
            }
            // The counter advances on every call, whether or not anything was sent. For example,
            // _intTns 7 becomes 8, and Globals.UpdateTns builds the next _strTns from 8.
            _strTns = Globals.UpdateTns(++_intTns);
            
            
        }

        /// <summary>
        /// Sends command 02 with flag Q. Its multicast template has spaces after several closing
        /// tags, which leave whitespace text between elements; the client-socket template has none.
        /// </summary>
        private void SenderCMD02Q() /* Network settings */
        {
            string msg =
                        "<?xml version=\"1.0\"?>" +
                        "<MCAST-MSG>" +
                            "<HEADER>" +
                                "<MSGTYPE>" +
                                    "<CMD>02</CMD>" +
                                    "<FLAG>Q</FLAG> " +
                                    "<ENCRYPTION>YES</ENCRYPTION>" +
                                "</MSGTYPE>" +
                                "<SOURCE>" +
                                    "<LOG>Svr</LOG>" +
                                    "<PHY>000000000000</PHY> " +
                                "</SOURCE>" +
                                "<DEST>" +
                                    "<LOG>Dev</LOG>" +
                                    "<PHY>" + _physicalAddress + "</PHY> " +
                                "</DEST>" +
                                "<TNS>" + _strTns + "</TNS>" +
                                "<TICKET>000000</TICKET> " +
                            "</HEADER>" +
                            "<DATA>" +
                            "</DATA> " +
                        "</MCAST-MSG>";
            
            // If in CLIENTSOCKET mode, use Client packet structure that works with Raspberry Pi

            if (Globals.COMM_TYPE == "CLIENTSOCKET")
                msg =
                       "<?xml version=\"1.0\"?>" +
                       "<MCAST-MSG>" +
                           "<HEADER>" +
                               "<MSGTYPE>" +
                                   "<CMD>02</CMD>" +
                                   "<FLAG>Q</FLAG>" +
                                   "<ENCRYPTION>YES</ENCRYPTION>" +
                               "</MSGTYPE>" +
                               "<SOURCE>" +
                                   "<LOG>Svr</LOG>" +
                                   "<PHY>000000000000</PHY>" +
                               "</SOURCE>" +
                               "<DEST>" +
                                   "<LOG>Dev</LOG>" +
                                   "<PHY>FFFFFFFFFFFF</PHY>" +
                                "</DEST>" +
                               "<TNS>00000001</TNS>" +
                               "<TICKET>000000</TICKET>" +
                           "</HEADER>" +
                           "<DATA>" +
                           "</DATA>" +
                       "</MCAST-MSG>";

            // Multicast sending waits in 50 ms steps until DevCfgPacketProcessor has set
            // _listenerReady, and if that loop never starts the call never returns. When this is
            // called from inside that loop, the flag is already set and there is no wait.
            if (Globals.COMM_TYPE == "MULTICAST")
            {
                while (!_listenerReady) Thread.Sleep(50);
                Globals.SendMessage(msg);
            }
            else if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                try
                {
                    DevCfgGlobals.SendMessage(msg);
                    Thread.Sleep(200);
               }
                catch { }
            }
            // As in the other senders, the counter advances even when the client-socket send
            // threw.
            _strTns = Globals.UpdateTns(++_intTns);
        }

        /// <summary>
        /// Sends command 04 with flag Q, using the same two-template pattern as SenderCMD01Q,
        /// including a multicast send that does not wait for _listenerReady.
        /// </summary>
        private void SenderCMD04Q() /* Server settings */
        {
            string msg =
                        "<?xml version=\"1.0\"?>" +
                        "<MCAST-MSG>" +
                            "<HEADER>" +
                                "<MSGTYPE>" +
                                    "<CMD>04</CMD>" +
                                    "<FLAG>Q</FLAG>" +
                                    "<ENCRYPTION>YES</ENCRYPTION>" +
                                "</MSGTYPE>" +
                                "<SOURCE>" +
                                    "<LOG>Svr</LOG>" +
                                    "<PHY>000000000000</PHY>" +
                                "</SOURCE>" +
                                "<DEST>" +
                                    "<LOG>Dev</LOG>" +
                                    "<PHY>" + _physicalAddress + "</PHY>" +
                                "</DEST>" +
                                "<TNS>" + _strTns + "</TNS>" +
                                "<TICKET>000000</TICKET>" +
                            "</HEADER>" +
                            "<DATA>" +
                            "</DATA>" +
                        "</MCAST-MSG>";

            // If in CLIENTSOCKET mode, use Client packet structure that works with Raspberry Pi

            if (Globals.COMM_TYPE == "CLIENTSOCKET")
                msg =
                       "<?xml version=\"1.0\"?>" +
                       "<MCAST-MSG>" +
                           "<HEADER>" +
                               "<MSGTYPE>" +
                                   "<CMD>04</CMD>" +
                                   "<FLAG>Q</FLAG>" +
                                   "<ENCRYPTION>YES</ENCRYPTION>" +
                               "</MSGTYPE>" +
                               "<SOURCE>" +
                                   "<LOG>Svr</LOG>" +
                                   "<PHY>000000000000</PHY>" +
                               "</SOURCE>" +
                               "<DEST>" +
                                   "<LOG>Dev</LOG>" +
                                   "<PHY>FFFFFFFFFFFF</PHY>" +
                                "</DEST>" +
                               "<TNS>00000001</TNS>" +
                               "<TICKET>000000</TICKET>" +
                           "</HEADER>" +
                           "<DATA>" +
                           "</DATA>" +
                       "</MCAST-MSG>";

            if (Globals.COMM_TYPE == "MULTICAST")
            {
                Globals.SendMessage(msg);
            }
            else if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                try
                {
                    DevCfgGlobals.SendMessage(msg);
                    Thread.Sleep(200);
                }
                catch { }
            }
            _strTns = Globals.UpdateTns(++_intTns);            
        }
        
        /// <summary>
        /// Sends command 09 with flag Q, using a single template filled from destAddr and destTns
        /// rather than two full copies.
        /// </summary>
        private void SenderCMD09Q() /* Clock settings */
        {
            // 09 Q messages to the device should be changed to:
            // DEST header should be FFFFFFFFFFFF
            // TNS header should be 00000001
            // The incrementing TNS should have no effect - click refresh twice and see TNS print 1,3
            
            string destAddr = _physicalAddress;
            string destTns  = _strTns;
            
            // For any COMM_TYPE other than CLIENTSOCKET, the else branch waits in 100 ms steps for
            // _listenerReady. The message then uses the TNS captured before that wait.
            if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                destAddr = "FFFFFFFFFFFF";
                destTns  = "00000001";
            }
            else
                while (!_listenerReady) Thread.Sleep(100);

            string msg = "<?xml version=\"1.0\"?>" +
                        "<MCAST-MSG>" +
                            "<HEADER>" +
                                "<MSGTYPE>" +
                                    "<CMD>09</CMD>" +
                                    "<FLAG>Q</FLAG>" +
                                    "<ENCRYPTION>YES</ENCRYPTION>" +
                                "</MSGTYPE>" +
                                "<SOURCE>" +
                                    "<LOG>Svr</LOG>" +
                                    "<PHY>000000000000</PHY>" +
                                "</SOURCE>" +
                                "<DEST>" +
                                    "<LOG>Dev</LOG>" +
                                    "<PHY>" + destAddr + "</PHY>" +
                                "</DEST>" +
                                "<TNS>" + destTns + "</TNS>" +
                                "<TICKET>000000</TICKET>" +
                            "</HEADER>" +
                            "<DATA>" +
                            "</DATA>" +
                        "</MCAST-MSG>";

            if (Globals.COMM_TYPE == "MULTICAST")
            {
                Globals.SendMessage(msg);
            }
            else if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                // Unlike SenderCMD01Q, SenderCMD02Q and SenderCMD04Q, this client-socket send has
                // no 200 ms pause afterwards.
                try
                {
                    DevCfgGlobals.SendMessage(msg);
                }
                catch { }
            }
            _strTns = Globals.UpdateTns(++_intTns);
        }

        /// <summary>
        /// Sends the command 11 query that both receive loops issue when their poll interval
        /// passes. ResetAllFields runs first, synchronously on the UI thread, so the displayed
        /// fields are reset before the query is built and sent.
        /// </summary>
        private void SenderCMD11Q() /* Lock modules */
        {
            this.Dispatcher.Invoke((VoidCallback)ResetAllFields);
                        
            string msg =
                        "<?xml version=\"1.0\"?>" +
                        "<MCAST-MSG>" +
                            "<HEADER>" +
                                "<MSGTYPE>" +
                                    "<CMD>11</CMD>" +
                                    "<FLAG>Q</FLAG> " +
                                    "<ENCRYPTION>YES</ENCRYPTION>" +
                                "</MSGTYPE>" +
                                "<SOURCE>" +
                                    "<LOG>Svr</LOG>" +
                                    "<PHY>000000000000</PHY> " +
                                "</SOURCE>" +
                                "<DEST>" +
                                    "<LOG>Dev</LOG>" +
                                    "<PHY>" + _physicalAddress + "</PHY> " +
                                "</DEST>" +
                                "<TNS>" + _strTns + "</TNS>" +
                                "<TICKET>000000</TICKET> " +
                            "</HEADER>" +
                            "<DATA>" +
                            "</DATA> " +
                        "</MCAST-MSG>";
                
             // If in CLIENTSOCKET mode, use Client packet structure that works with Raspberry Pi

            if (Globals.COMM_TYPE == "CLIENTSOCKET")
                msg =
                       "<?xml version=\"1.0\"?>" +
                       "<MCAST-MSG>" +
                           "<HEADER>" +
                               "<MSGTYPE>" +
                                   "<CMD>11</CMD>" +
                                   "<FLAG>Q</FLAG>" +
                                   "<ENCRYPTION>YES</ENCRYPTION>" +
                               "</MSGTYPE>" +
                               "<SOURCE>" +
                                   "<LOG>Svr</LOG>" +
                                   "<PHY>000000000000</PHY>" +
                               "</SOURCE>" +
                               "<DEST>" +
                                   "<LOG>Dev</LOG>" +
                                   "<PHY>FFFFFFFFFFFF</PHY>" +
                                "</DEST>" +
                               "<TNS>00000001</TNS>" +
                               "<TICKET>000000</TICKET>" +
                           "</HEADER>" +
                           "<DATA>" +
                           "</DATA>" +
                       "</MCAST-MSG>";

            // Multicast waits for _listenerReady as SenderCMD02Q does. The client-socket send has
            // no trailing pause.
            if (Globals.COMM_TYPE == "MULTICAST")
            {
                while (!_listenerReady) Thread.Sleep(50);
                Globals.SendMessage(msg);
            }
            else if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                try
                {
                    DevCfgGlobals.SendMessage(msg);
                }
                catch { }
            }
            _strTns = Globals.UpdateTns(++_intTns);
        }
        #endregion

        #region Utility Methods
        private string GetOctet(string address, int index)
        {
            if (address == "")
                return "0";

            try
            {
                string[] oct_array = address.Split(new char[] { '.' });
                switch (index)
                {
                    case 1: return oct_array[0];
                    case 2: return oct_array[1];
                    case 3: return oct_array[2];
                    case 4: return oct_array[3];
                    default: return "0";
                }
            }
            catch // Will catch errors if 'address' is invalid
            {
                return "0";
            }
        }

        /// <summary>
        /// Restores black text on a white background for the same 28 boxes that RemoveZeroesFromAll
        /// handles, leaving their text untouched. One white brush and one black brush are shared by
        /// every box, so changing either brush object later would recolor all of them at once.
        /// </summary>
        private void ClearAllOctets()
        {
            SolidColorBrush brush_white = new SolidColorBrush(System.Windows.Media.Colors.White);
            SolidColorBrush brush_black = new SolidColorBrush(System.Windows.Media.Colors.Black);

            IpAddr1of4.Background = brush_white;
            IpAddr1of4.Foreground = brush_black;
            IpAddr2of4.Background = brush_white;
            IpAddr2of4.Foreground = brush_black;
            IpAddr3of4.Background = brush_white;
            IpAddr3of4.Foreground = brush_black;
            IpAddr4of4.Background = brush_white;
            IpAddr4of4.Foreground = brush_black;

            Subnet1of4.Background = brush_white;
            Subnet1of4.Foreground = brush_black;
            Subnet2of4.Background = brush_white;
            Subnet2of4.Foreground = brush_black;
            Subnet3of4.Background = brush_white;
            Subnet3of4.Foreground = brush_black;
            Subnet4of4.Background = brush_white;
            Subnet4of4.Foreground = brush_black;

            Gateway1of4.Background = brush_white;
            Gateway1of4.Foreground = brush_black;
            Gateway2of4.Background = brush_white;
            Gateway2of4.Foreground = brush_black;
            Gateway3of4.Background = brush_white;
            Gateway3of4.Foreground = brush_black;
            Gateway4of4.Background = brush_white;
            Gateway4of4.Foreground = brush_black;

            DnsPrimary1of4.Background = brush_white;
            DnsPrimary1of4.Foreground = brush_black;
            DnsPrimary2of4.Background = brush_white;
            DnsPrimary2of4.Foreground = brush_black;
            DnsPrimary3of4.Background = brush_white;
            DnsPrimary3of4.Foreground = brush_black;
            DnsPrimary4of4.Background = brush_white;
            DnsPrimary4of4.Foreground = brush_black;

            DnsSecondary1of4.Background = brush_white;
            DnsSecondary1of4.Foreground = brush_black;
            DnsSecondary2of4.Background = brush_white;
            DnsSecondary2of4.Foreground = brush_black;
            DnsSecondary3of4.Background = brush_white;
            DnsSecondary3of4.Foreground = brush_black;
            DnsSecondary4of4.Background = brush_white;
            DnsSecondary4of4.Foreground = brush_black;

            DnsTertiary1of4.Background = brush_white;
            DnsTertiary1of4.Foreground = brush_black;
            DnsTertiary2of4.Background = brush_white;
            DnsTertiary2of4.Foreground = brush_black;
            DnsTertiary3of4.Background = brush_white;
            DnsTertiary3of4.Foreground = brush_black;
            DnsTertiary4of4.Background = brush_white;
            DnsTertiary4of4.Foreground = brush_black;

            Method1IpAddr1of4.Background = brush_white;
            Method1IpAddr1of4.Foreground = brush_black;
            Method1IpAddr2of4.Background = brush_white;
            Method1IpAddr2of4.Foreground = brush_black;
            Method1IpAddr3of4.Background = brush_white;
            Method1IpAddr3of4.Foreground = brush_black;
            Method1IpAddr4of4.Background = brush_white;
            Method1IpAddr4of4.Foreground = brush_black;
        }
        #endregion
    }
}
