/*
 * Handles the device configuration window's commands and buttons: reading the device's NDE reply
 * into the PIM label grid, refreshing the focused tab, checking and saving edits, and closing.
 * CMD_11_R parses the XML reply and sends each PIM entry to its row in the A or B column through
 * the Dispatcher, while SetNdeTab lays out the tab strip. DevCfgRefresh queries only the focused
 * tab and clears the change flags that the OK handler reads. DevCfgOkButton_Click checks only the
 * flagged groups, copies them into the shared DevCfgGlobals and opens ConfirmChangesWindow, and a
 * save there triggers another refresh. OnClosed sets the stop flags and, in client-socket mode,
 * closes the TCP socket.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CALRILIO;
using System.Net.NetworkInformation;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Windows.Threading;

namespace CALRILIO
{
    public partial class DeviceConfiguration : System.Windows.Window
    {
        /// <summary>
        /// Sets the tab widths and shows or collapses the server tab; the NDE tab is always shown.
        /// </summary>
        private void SetNdeTab()
        {
            // On a Raspberry Pi this method changes nothing. Both layouts add up to 650:
            // 109+108+108+108+108+109 with the server tab, and five tabs of 130 plus a server tab
            // of width 0 without it, so the tab strip keeps the same total width.
            if (!IsRaspberryPi())
            {
                if (_showServerTab)
                {
                    SecurityTab.Width = 109;
                    GeneralTab.Width = 108;
                    NetworkTab.Width = 108;
                    ServerTab.Width = 108;
                    ServerTab.Visibility = Visibility.Visible;
                    ClockTab.Width = 108;
                    NdeTab.Width = 109;
                    NdeTab.Visibility = Visibility.Visible;
                }
                else
                {
                    SecurityTab.Width = 130;
                    GeneralTab.Width = 130;
                    NetworkTab.Width = 130;
                    // Width 0 together with Collapsed keeps the hidden server tab from taking any
                    // of the strip's width.
                    ServerTab.Width = 0;
                    ServerTab.Visibility = Visibility.Collapsed;
                    ClockTab.Width = 130;
                    NdeTab.Width = 130;
                    NdeTab.Visibility = Visibility.Visible;
                }
            }
        }

        
        /////////******************************///////////////////
        /////////***********DEVICE CMD*********///////////////////
        /////////******************************///////////////////

        private void CMD_11_R(string xml)
        {
            // Only a reply that arrives while the NDE tab has focus re-enables the window and
            // moves _refreshTime off the tick count that DevCfgRefreshButton_Click stored. A reply
            // for an unfocused NDE tab still fills the labels below.
            if (_ndeTabFocus)
            {
                Dispatcher.Invoke(new BooleanCallback(this.UpdateWindowState), true);
                _refreshTime = -1;
            }

            // _refreshBtnClicked is cleared on every reply, whether or not the NDE tab has focus.
            _refreshBtnClicked = false;
            // Runs before any PIM row is written, so whatever it resets is filled again only from
            // this reply. Each Invoke waits for the UI thread to finish before the next step runs.
            Dispatcher.Invoke(new VoidCallback(this.ClearNdeLocksTab));
            NdeTab.Dispatcher.Invoke(new VoidCallback(this.SetNdeTab));
            Dispatcher.Invoke(new VoidCallback(this.UpdateRefreshStatusTextBox));

            // The reply is read forward only, in document order: BOARDTYPE, then the element after
            // it as the PIM count, then npim entries starting at P0.
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                string btype = "";
                int npim = 0;
                // If BOARDTYPE is missing or its content cannot be read, the board is taken to be
                // VBB.
                reader.ReadToFollowing("BOARDTYPE");
                try
                {
                    btype = reader.ReadElementContentAsString();
                }
                catch
                {
                    btype = "VBB";
                }
                reader.MoveToNextAttribute();
                try
                {
                    // The element after BOARDTYPE is parsed as the PIM count. Missing or
                    // non-numeric content gives 0, and then the loop below reads no entries.
                    npim = int.Parse(reader.ReadElementContentAsString());
                }
                catch
                {
                    npim = 0;
                }
                // VBB maps to 0 and SMS to 1. Any other text leaves DevCfgGlobals.boardType
                // unchanged, so the value from an earlier reply stays.
                if (btype == "VBB") DevCfgGlobals.boardType = 0;
                else if (btype == "SMS") DevCfgGlobals.boardType = 1;

                // Called only after boardType has been settled for this reply.
                SetChannelLabels();

                reader.ReadToFollowing("P0");  // start of pim entries
                // Exactly npim elements are read, one after another, starting at P0.
                for (int i = 0; i < npim; i++)
                {
                    // Each entry has the form channel.number.comm.low.high split on '.'. For
                    // example, "2.5.X.10.20" gives channel 2, PIM 5, comm X, low 10 and high 20.
                    // An entry with fewer than five fields, or with a non-numeric channel or
                    // number, throws out of this method, because nothing here catches it.
                    string[] pimstr = reader.ReadElementContentAsString().Split('.');
                    // The fields go into the shared DevCfgGlobals before the labels are set, so
                    // once the loop ends they hold the last entry read.
                    DevCfgGlobals.pimChannel = pimstr[0];
                    DevCfgGlobals.pimNum = pimstr[1];
                    DevCfgGlobals.pimComm = pimstr[2];
                    DevCfgGlobals.pimLo = pimstr[3];
                    DevCfgGlobals.pimHi = pimstr[4];
                    // Any exception here is ignored, and the loop goes on to the next entry.
                    try { reader.MoveToNextAttribute(); }   // PIM id
                    catch { }

                    // The channel picks the column, shifted by the board type. On VBB (0), channel
                    // 1 fills column A and channel 2 fills column B. On SMS (1), channel 2 fills A
                    // and channel 3 fills B. Entries on any other channel are skipped.
                    if (int.Parse(DevCfgGlobals.pimChannel) == (1 + DevCfgGlobals.boardType))
                    {
                        switch (int.Parse(DevCfgGlobals.pimNum))
                        {
                            // Each case passes that PIM row's number label, comm label, low and
                            // high labels and button to UpdateNdeLabels on the UI thread, together
                            // with the values just parsed. The second argument is true for every
                            // row.
                            case 1: Pim01cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels), 
                                Pim01cAnum, true, Pim01cAcomm, Pim01cAlow, DevCfgGlobals.pimLo, Pim01cAhigh, DevCfgGlobals.pimHi, 
                                Pim01cAbutton, DevCfgGlobals.pimComm); break;
                            case 2: Pim02cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim02cAnum, true, Pim02cAcomm, Pim02cAlow, DevCfgGlobals.pimLo, Pim02cAhigh, DevCfgGlobals.pimHi, 
                                Pim02cAbutton, DevCfgGlobals.pimComm); break;
                            case 3: Pim03cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim03cAnum, true, Pim03cAcomm, Pim03cAlow, DevCfgGlobals.pimLo, Pim03cAhigh, DevCfgGlobals.pimHi, 
                                Pim03cAbutton, DevCfgGlobals.pimComm); break;
                            case 4: Pim04cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim04cAnum, true, Pim04cAcomm, Pim04cAlow, DevCfgGlobals.pimLo, Pim04cAhigh, DevCfgGlobals.pimHi, 
                                Pim04cAbutton, DevCfgGlobals.pimComm); break;
                            case 5: Pim05cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim05cAnum, true, Pim05cAcomm, Pim05cAlow, DevCfgGlobals.pimLo, Pim05cAhigh, DevCfgGlobals.pimHi, 
                                Pim05cAbutton, DevCfgGlobals.pimComm); break;
                            case 6: Pim06cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim06cAnum, true, Pim06cAcomm, Pim06cAlow, DevCfgGlobals.pimLo, Pim06cAhigh, DevCfgGlobals.pimHi, 
                                Pim06cAbutton, DevCfgGlobals.pimComm); break;
                            case 7: Pim07cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim07cAnum, true, Pim07cAcomm, Pim07cAlow, DevCfgGlobals.pimLo, Pim07cAhigh, DevCfgGlobals.pimHi, 
                                Pim07cAbutton, DevCfgGlobals.pimComm); break;
                            case 8: Pim08cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim08cAnum, true, Pim08cAcomm, Pim08cAlow, DevCfgGlobals.pimLo, Pim08cAhigh, DevCfgGlobals.pimHi, 
                                Pim08cAbutton, DevCfgGlobals.pimComm); break;
                            case 9: Pim09cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim09cAnum, true, Pim09cAcomm, Pim09cAlow, DevCfgGlobals.pimLo, Pim09cAhigh, DevCfgGlobals.pimHi, 
                                Pim09cAbutton, DevCfgGlobals.pimComm); break;
                            case 10: Pim10cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim10cAnum, true, Pim10cAcomm, Pim10cAlow, DevCfgGlobals.pimLo, Pim10cAhigh, DevCfgGlobals.pimHi, 
                                Pim10cAbutton, DevCfgGlobals.pimComm); break;
                            case 11: Pim11cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim11cAnum, true, Pim11cAcomm, Pim11cAlow, DevCfgGlobals.pimLo, Pim11cAhigh, DevCfgGlobals.pimHi, 
                                Pim11cAbutton, DevCfgGlobals.pimComm); break;
                            case 12: Pim12cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim12cAnum, true, Pim12cAcomm, Pim12cAlow, DevCfgGlobals.pimLo, Pim12cAhigh, DevCfgGlobals.pimHi, 
                                Pim12cAbutton, DevCfgGlobals.pimComm); break;
                            case 13: Pim13cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim13cAnum, true, Pim13cAcomm, Pim13cAlow, DevCfgGlobals.pimLo, Pim13cAhigh, DevCfgGlobals.pimHi, 
                                Pim13cAbutton, DevCfgGlobals.pimComm); break;
                            case 14: Pim14cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim14cAnum, true, Pim14cAcomm, Pim14cAlow, DevCfgGlobals.pimLo, Pim14cAhigh, DevCfgGlobals.pimHi, 
                                Pim14cAbutton, DevCfgGlobals.pimComm); break;
                            case 15: Pim15cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim15cAnum, true, Pim15cAcomm, Pim15cAlow, DevCfgGlobals.pimLo, Pim15cAhigh, DevCfgGlobals.pimHi, 
                                Pim15cAbutton, DevCfgGlobals.pimComm); break;
                            case 16: Pim16cAbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim16cAnum, true, Pim16cAcomm, Pim16cAlow, DevCfgGlobals.pimLo, Pim16cAhigh, DevCfgGlobals.pimHi, 
                                Pim16cAbutton, DevCfgGlobals.pimComm); break;
                            // A PIM number outside 1 to 16 has no row, so that entry is dropped.
                            default: break;
                        }
                    }

                    else if (int.Parse(DevCfgGlobals.pimChannel) == (2 + DevCfgGlobals.boardType))
                    {
                        // Same mapping as column A, using the cB controls of the matching row.
                        switch (int.Parse(DevCfgGlobals.pimNum))
                        {
                            case 1: Pim01cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim01cBnum, true, Pim01cBcomm, Pim01cBlow, DevCfgGlobals.pimLo, Pim01cBhigh, DevCfgGlobals.pimHi, 
                                Pim01cBbutton, DevCfgGlobals.pimComm); break;
                            case 2: Pim02cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim02cBnum, true, Pim02cBcomm, Pim02cBlow, DevCfgGlobals.pimLo, Pim02cBhigh, DevCfgGlobals.pimHi, 
                                Pim02cBbutton, DevCfgGlobals.pimComm); break;
                            case 3: Pim03cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim03cBnum, true, Pim03cBcomm, Pim03cBlow, DevCfgGlobals.pimLo, Pim03cBhigh, DevCfgGlobals.pimHi, 
                                Pim03cBbutton, DevCfgGlobals.pimComm); break;
                            case 4: Pim04cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim04cBnum, true, Pim04cBcomm, Pim04cBlow, DevCfgGlobals.pimLo, Pim04cBhigh, DevCfgGlobals.pimHi, 
                                Pim04cBbutton, DevCfgGlobals.pimComm); break;
                            case 5: Pim05cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim05cBnum, true, Pim05cBcomm, Pim05cBlow, DevCfgGlobals.pimLo, Pim05cBhigh, DevCfgGlobals.pimHi, 
                                Pim05cBbutton, DevCfgGlobals.pimComm); break;
                            case 6: Pim06cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim06cBnum, true, Pim06cBcomm, Pim06cBlow, DevCfgGlobals.pimLo, Pim06cBhigh, DevCfgGlobals.pimHi, 
                                Pim06cBbutton, DevCfgGlobals.pimComm); break;
                            case 7: Pim07cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim07cBnum, true, Pim07cBcomm, Pim07cBlow, DevCfgGlobals.pimLo, Pim07cBhigh, DevCfgGlobals.pimHi, 
                                Pim07cBbutton, DevCfgGlobals.pimComm); break;
                            case 8: Pim08cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim08cBnum, true, Pim08cBcomm, Pim08cBlow, DevCfgGlobals.pimLo, Pim08cBhigh, DevCfgGlobals.pimHi, 
                                Pim08cBbutton, DevCfgGlobals.pimComm); break;
                            case 9: Pim09cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim09cBnum, true, Pim09cBcomm, Pim09cBlow, DevCfgGlobals.pimLo, Pim09cBhigh, DevCfgGlobals.pimHi, 
                                Pim09cBbutton, DevCfgGlobals.pimComm); break;
                            case 10: Pim10cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim10cBnum, true, Pim10cBcomm, Pim10cBlow, DevCfgGlobals.pimLo, Pim10cBhigh, DevCfgGlobals.pimHi, 
                                Pim10cBbutton, DevCfgGlobals.pimComm); break;
                            case 11: Pim11cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim11cBnum, true, Pim11cBcomm, Pim11cBlow, DevCfgGlobals.pimLo, Pim11cBhigh, DevCfgGlobals.pimHi, 
                                Pim11cBbutton, DevCfgGlobals.pimComm); break;
                            case 12: Pim12cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim12cBnum, true, Pim12cBcomm, Pim12cBlow, DevCfgGlobals.pimLo, Pim12cBhigh, DevCfgGlobals.pimHi, 
                                Pim12cBbutton, DevCfgGlobals.pimComm); break;
                            case 13: Pim13cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim13cBnum, true, Pim13cBcomm, Pim13cBlow, DevCfgGlobals.pimLo, Pim13cBhigh, DevCfgGlobals.pimHi, 
                                Pim13cBbutton, DevCfgGlobals.pimComm); break;
                            case 14: Pim14cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim14cBnum, true, Pim14cBcomm, Pim14cBlow, DevCfgGlobals.pimLo, Pim14cBhigh, DevCfgGlobals.pimHi, 
                                Pim14cBbutton, DevCfgGlobals.pimComm); break;
                            case 15: Pim15cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim15cBnum, true, Pim15cBcomm, Pim15cBlow, DevCfgGlobals.pimLo, Pim15cBhigh, DevCfgGlobals.pimHi, 
                                Pim15cBbutton, DevCfgGlobals.pimComm); break;
                            case 16: Pim16cBbutton.Dispatcher.Invoke(new NdeLabelsCallback(this.UpdateNdeLabels),
                                Pim16cBnum, true, Pim16cBcomm, Pim16cBlow, DevCfgGlobals.pimLo, Pim16cBhigh, DevCfgGlobals.pimHi, 
                                Pim16cBbutton, DevCfgGlobals.pimComm); break;
                            default: break;
                        }
                    }
                }
            }
        }




        /////////******************************///////////////////
        /////////*********ACTION BUTTONS*******///////////////////
        /////////******************************///////////////////

        /// <summary>
        /// Refreshes all Device Configuration entries to most current settings.
        /// </summary>
        private void DevCfgRefresh()
        {
            // A refresh only ever turns the OK button off; some other call, such as
            // EnableOkButton("ON"), must turn it back on.
            DevCfgOkButton.IsEnabled = false;
            // _accept01R is raised on every refresh, whichever tab has focus.
            _accept01R = true;

            // Only the focused tab is queried, and the first focus flag that is set wins. With
            // none set, no query is sent. For the NDE tab, ClearNdeLocksTab runs before its query
            // goes out.
            if (_generalTabFocus) SenderCMD01Q();
            else if (_networkTabFocus) SenderCMD02Q();
            else if (_serverTabFocus) SenderCMD04Q();
            else if (_clockTabFocus) SenderCMD09Q();
            else if (_ndeTabFocus) { ClearNdeLocksTab(); SenderCMD11Q();}

            // The clock controls get their disabled look on every refresh, whatever tab has focus.
            // Any exception is swallowed, so the change flags below are still cleared.
            try
            {
                //Reset DET Radio Button
                SetClockRadioButton.IsChecked = false;

                //Disable DateTextBox
                DateTextBlock.IsEnabled = false;
                DateTextBlock.Background = new SolidColorBrush(Colors.Transparent);
                DateTextBlock.Foreground = new SolidColorBrush(Colors.Gray);

                //Disable Comboboxes
                CalendarComboBox.IsEnabled = false;

                //Disable testboxes and set buttons
                HourTextBox.IsEnabled = false;
                HourTextBox.Foreground = new SolidColorBrush(Colors.Gray);
                MinuteTextBox.IsEnabled = false;
                MinuteTextBox.Foreground = new SolidColorBrush(Colors.Gray);
                SecondTextBox.IsEnabled = false;
                SecondTextBox.Foreground = new SolidColorBrush(Colors.Gray);
                // Both time colons get the same fixed light brush, converted from a hex colour
                // string.
                TimeColon1of2.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FBFBFB");
                TimeColon2of2.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FBFBFB");
                AmPmTextBox.IsEnabled = false;
                AmPmTextBox.Foreground = new SolidColorBrush(Colors.Gray);

                TimeUpButton.IsEnabled = false;
                TimeDownButton.IsEnabled = false;

                TimezoneComboBox.IsEnabled = false;

                //Disable SyncClockCheckbox
                SyncClockToPcCheckBox.IsEnabled = false;
            }
            catch {  }

            // Clearing every change flag means the next OK click checks and copies nothing until a
            // control is edited again.
            _generalChange = false;
            _networkChange = false;
            _dateTimeChanged = false;
            _timezoneChanged = false;
            _serverChange = false;
        }

        /// <summary>
        /// Turns OK button on and off.
        /// </summary>
        /// <param name="ONorOFF">Must be "ON" or "OFF"</param>
        private void EnableOkButton(string ONorOFF)
        {
            // Any string other than exactly "ON" or "OFF" leaves the button as it is.
            if (ONorOFF == "ON") DevCfgOkButton.IsEnabled = true;
            else if (ONorOFF == "OFF") DevCfgOkButton.IsEnabled = false;
        }

        //confirm changes window
        private void ConfirmChangesWindow(bool general, bool network, bool dateTime, bool timezone, int server)
        {

            // _intTns goes up once per prompt when a general, network, date/time or time zone
            // change is included. A server-only change (server 1 or 2, all others false) leaves it
            // unchanged. The new value is passed to the prompt.
            if (general || network || dateTime || timezone) _intTns++;
            if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                // _idleMode is held true only in CLIENTSOCKET mode, and only while the modal
                // prompt is open.
                _idleMode = true;
            }
            // Owner = this ties the prompt to this window. ShowDialog blocks until the prompt
            // closes, and only a result of true counts as saved; false and null do not.
            bool? saved = new SaveDevCfgPrompt(general, network, dateTime, timezone, server, _intTns,
                _physicalAddress, _showServerTab) { Owner = this }.ShowDialog();
            // Idle mode is lifted as soon as the dialog returns, before any refresh query is sent.
            if (Globals.COMM_TYPE == "CLIENTSOCKET") _idleMode = false;
            // After a save the device is read again, which clears the change flags; after Cancel the edits stay.
            if (saved == true) DevCfgRefresh();

        }

        /// <summary>
        /// Sets the IP address border background according to its state.
        /// </summary>           
        private void IpAddrBorder_isEnabled(bool en) { if (en) IpAddrBorder.Background = DevCfgGlobals.ipAddrDotEnabledBrush; else IpAddrBorder.Background = DevCfgGlobals.ipAddrDotDisabledBrush; }
       
        /// <summary>
        /// Sets the subnet mask border background according to its state.
        /// </summary>
        private void SubnetBorder_isEnabled(bool en) { if (en) SubnetBorder.Background = DevCfgGlobals.ipAddrDotEnabledBrush; else SubnetBorder.Background = DevCfgGlobals.ipAddrDotDisabledBrush; }
        
        /// <summary>
        /// Sets the gateway address border background according to its state.
        /// </summary>
        private void GatewayBorder_isEnabled(bool en) { if (en) GatewayBorder.Background = DevCfgGlobals.ipAddrDotEnabledBrush; else GatewayBorder.Background = DevCfgGlobals.ipAddrDotDisabledBrush; }

        /// <summary>
        /// Sets the IP address dot backgrounds according to their state.
        /// </summary>
        private void IpAddrDot1of3_isEnabled(bool dot) { if (dot) IpAddrDot1of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush; else IpAddrDot1of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush; }
        /// <summary>
        /// Same rule as the first dot: true gives ipAddrDotEnabledBrush, false gives ipAddrDotDisabledBrush.
        /// </summary>
        private void IpAddrDot2of3_isEnabled(bool dot) { if (dot) IpAddrDot2of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush; else IpAddrDot2of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush; }
        private void IpAddrDot3of3_isEnabled(bool dot) { if (dot) IpAddrDot3of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush; else IpAddrDot3of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush; }

        /// <summary>
        /// Sets the subnet mask dot backgrounds according to their state.
        /// </summary>
        private void SubnetDot1of3_isEnabled(bool dot) { if (dot) SubnetDot1of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush; else SubnetDot1of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush; }
        /// <summary>
        /// Same rule as the IP address dots: true gives ipAddrDotEnabledBrush, false gives
        /// ipAddrDotDisabledBrush.
        /// </summary>
        private void SubnetDot2of3_isEnabled(bool dot) { if (dot) SubnetDot2of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush; else SubnetDot2of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush; }
        private void SubnetDot3of3_isEnabled(bool dot) { if (dot) SubnetDot3of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush; else SubnetDot3of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush; }

        /// <summary>
        /// Sets the gateway dot backgrounds according to their state, as the IP address dots.
        /// </summary>
        private void GatewayDot1of3_isEnabled(bool dot) { if (dot) GatewayDot1of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush; else GatewayDot1of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush; }
        private void GatewayDot2of3_isEnabled(bool dot) { if (dot) GatewayDot2of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush; else GatewayDot2of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush; }
        private void GatewayDot3of3_isEnabled(bool dot) { if (dot) GatewayDot3of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush; else GatewayDot3of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush; }

        /// <summary>
        /// Setters handed to the Dispatcher by the reply parsers: each puts the text into its box.
        /// </summary>
        private void SetLogicalName(string str) { LogicalNameTextbox.Text = str; }
        private void SetLocation(string str) { LocationTextbox.Text = str; }
        private void SetSearchPath(string str) { SearchPathTextBox.Text = str; }
        private void SetIpAddr1of4(string str) { IpAddr1of4.Text = str; }
        private void SetIpAddr2of4(string str) { IpAddr2of4.Text = str; }
        private void SetIpAddr3of4(string str) { IpAddr3of4.Text = str; }
        private void SetIpAddr4of4(string str) { IpAddr4of4.Text = str; }
        private void SetSubnet1of4(string str) { Subnet1of4.Text = str; }
        private void SetSubnet2of4(string str) { Subnet2of4.Text = str; }
        private void SetSubnet3of4(string str) { Subnet3of4.Text = str; }
        private void SetSubnet4of4(string str) { Subnet4of4.Text = str; }
        private void SetGateway1of4(string str) { Gateway1of4.Text = str; }
        private void SetGateway2of4(string str) { Gateway2of4.Text = str; }
        private void SetGateway3of4(string str) { Gateway3of4.Text = str; }
        private void SetGateway4of4(string str) { Gateway4of4.Text = str; }
        private void SetDnsPrimary1of4(string str) { DnsPrimary1of4.Text = str; }
        private void SetDnsPrimary2of4(string str) { DnsPrimary2of4.Text = str; }
        private void SetDnsPrimary3of4(string str) { DnsPrimary3of4.Text = str; }
        private void SetDnsPrimary4of4(string str) { DnsPrimary4of4.Text = str; }
        private void SetDnsSecondary1of4(string str) { DnsSecondary1of4.Text = str; }
        private void SetDnsSecondary2of4(string str) { DnsSecondary2of4.Text = str; }
        private void SetDnsSecondary3of4(string str) { DnsSecondary3of4.Text = str; }
        private void SetDnsSecondary4of4(string str) { DnsSecondary4of4.Text = str; }
        private void SetDnsTertiary1of4(string str) { DnsTertiary1of4.Text = str; }
        private void SetDnsTertiary2of4(string str) { DnsTertiary2of4.Text = str; }
        private void SetDnsTertiary3of4(string str) { DnsTertiary3of4.Text = str; }
        private void SetDnsTertiary4of4(string str) { DnsTertiary4of4.Text = str; }

        /// <summary>
        /// Index 0 is static, 1 is DHCP. Selecting raises MethodComboBox_SelectionChanged.
        /// </summary>
        private void SetMethodCombobox(int index) { MethodComboBox.SelectedIndex = index; }

        /// <summary>
        /// "YES" checks automatic DNS, "NO" manual DNS.
        /// </summary>
        private void SetAutoDns(string str)
        {
            if (str == "YES") AutoDnsRadioButton.IsChecked = true;
            else if (str == "NO") ManualDnsRadioButton.IsChecked = true;
        }

        private void CheckManualDns() { ManualDnsRadioButton.IsChecked = true; }

        /// <summary>
        /// Enablers: "ON" enables the control, anything else disables it.
        /// </summary>
        private void EnableAutoDns(string str) { AutoDnsRadioButton.IsEnabled = (str == "ON"); }
        private void EnableManualDns(string str) { ManualDnsRadioButton.IsEnabled = (str == "ON"); }
        private void EnableIpAddr1of4(string str) { IpAddr1of4.IsEnabled = (str == "ON"); }
        private void EnableIpAddr2of4(string str) { IpAddr2of4.IsEnabled = (str == "ON"); }
        private void EnableIpAddr3of4(string str) { IpAddr3of4.IsEnabled = (str == "ON"); }
        private void EnableIpAddr4of4(string str) { IpAddr4of4.IsEnabled = (str == "ON"); }
        private void EnableSubnet1of4(string str) { Subnet1of4.IsEnabled = (str == "ON"); }
        private void EnableSubnet2of4(string str) { Subnet2of4.IsEnabled = (str == "ON"); }
        private void EnableSubnet3of4(string str) { Subnet3of4.IsEnabled = (str == "ON"); }
        private void EnableSubnet4of4(string str) { Subnet4of4.IsEnabled = (str == "ON"); }
        private void EnableGateway1of4(string str) { Gateway1of4.IsEnabled = (str == "ON"); }
        private void EnableGateway2of4(string str) { Gateway2of4.IsEnabled = (str == "ON"); }
        private void EnableGateway3of4(string str) { Gateway3of4.IsEnabled = (str == "ON"); }
        private void EnableGateway4of4(string str) { Gateway4of4.IsEnabled = (str == "ON"); }

        private string JoinOctets(TextBox octet1, TextBox octet2, TextBox octet3, TextBox octet4)
        {
            return octet1.Text + "." + octet2.Text + "." + octet3.Text + "." + octet4.Text;
        }

        /// <summary>
        /// The window stays disabled until the focused tab's reply or the manual-refresh timeout
        /// re-enables it.
        /// </summary>
        private void DevCfgRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is disabled before the query is sent, so no further input reaches it
            // while it waits. _refreshTime records when the wait began, for the timeout.
            IsEnabled = false;
            _refreshBtnClicked = true;
            _refreshTime = GetTicks();
            DevCfgRefresh();
        }

        /// <summary>
        /// Runs the rules of every changed tab. Only when all pass are the edited values copied into
        /// DevCfgGlobals, which SaveChangesConfirmation sends; a failed rule leaves its boxes red
        /// and nothing is sent.
        /// </summary>
        private void DevCfgOkButton_Click(object sender, RoutedEventArgs e)
        {
            // All three pass flags start true on each click. The checks below decide the outcome,
            // and any flag left false ends the click before anything is copied.
            _networkAddressPass = true;
            _serverPass = true;
            _dateTimePass = true;
            // _serverChangeMeth stays 0 unless a server change is copied below, and this value
            // reaches the prompt as its server argument.
            _serverChangeMeth = 0;
            // Both run on every click, before any rule, whatever tabs changed.
            ClearAllOctets();
            RemoveZeroesFromAll();

            if (_networkChange)
            {
                // The address, subnet and gateway rules run only for the static method (index 0).
                // With DHCP, only the manual DNS boxes are checked, and only if manual DNS is
                // chosen. The last argument is 0 for network-tab boxes and 1 for the server's
                // Method1 boxes.
                if (MethodComboBox.SelectedIndex == 0)      // STATIC
                {
                    UniversalAddressRules(IpAddr1of4, IpAddr2of4, IpAddr3of4, IpAddr4of4, 0);
                    AllIpAddressRules(IpAddr1of4, IpAddr2of4, IpAddr3of4, IpAddr4of4, 0);
                    AllSubnetRules(Subnet1of4, Subnet2of4, Subnet3of4, Subnet4of4);
                    UniversalAddressRules(Gateway1of4, Gateway2of4, Gateway3of4, Gateway4of4, 0);
                    AllIpAddressRules(Gateway1of4, Gateway2of4, Gateway3of4, Gateway4of4, 0);
                    CheckGatewayRange(GetGatewayRange());
                }
                // The DNS boxes are checked only when manual DNS is chosen, while all three DNS
                // addresses are copied below whenever the network tab changed.
                if (ManualDnsRadioButton.IsChecked == true)
                {
                    UniversalAddressRules(DnsPrimary1of4, DnsPrimary2of4, DnsPrimary3of4, DnsPrimary4of4, 0);
                    UniversalAddressRules(DnsSecondary1of4, DnsSecondary2of4, DnsSecondary3of4, DnsSecondary4of4, 0);
                    UniversalAddressRules(DnsTertiary1of4, DnsTertiary2of4, DnsTertiary3of4, DnsTertiary4of4, 0);
                }
            }

            if (_serverChange)
            {
                // Method 1 checks the server IP address and its port. Any other choice checks only
                // the Method 2 port, and the FQDN text is copied without a check.
                if (Method1RadioButton.IsChecked == true)
                {
                    UniversalAddressRules(Method1IpAddr1of4, Method1IpAddr2of4, Method1IpAddr3of4, Method1IpAddr4of4, 1);
                    AllIpAddressRules(Method1IpAddr1of4, Method1IpAddr2of4, Method1IpAddr3of4, Method1IpAddr4of4, 1);
                    CheckPortComboBox(Meth1PortTextBox);
                }
                else
                    CheckPortComboBox(Meth2PortTextBox);
            }

            if (_dateTimeChanged || _timezoneChanged)
            {
                // CheckHourTextBox resets _dateTimePass, so it runs first
                CheckHourTextBox();
                CheckMinSecTextBox(MinuteTextBox);
                CheckMinSecTextBox(SecondTextBox);
                // The AM/PM text must be exactly "AM" or "PM", so "am" fails.
                if (AmPmTextBox.Text != "AM" && AmPmTextBox.Text != "PM") _dateTimePass = false;
                try
                {
                    // The time zone values are written to DevCfgGlobals here, before the pass
                    // check below, so they are set even when another rule then fails. Any
                    // exception in the lookup, such as an index with no table entry, turns the
                    // combo box red.
                    Timezone tz = timezonesTable[TzIdConverter(TimezoneComboBox.SelectedIndex)];
                    DevCfgGlobals.newTzId = tz.id.ToString();
                    DevCfgGlobals.newTzDesc = tz.desc;
                    DevCfgGlobals.newTzVar = tz.var;
                    DevCfgGlobals.newTzDst = tz.dst;
                }
                catch
                {
                    // No time zone chosen
                    TimezoneComboBox.Background = new SolidColorBrush(Colors.Red);
                    _dateTimePass = false;
                }
            }

            // A single failed group stops the click here: no DevCfgGlobals field below is written
            // and no prompt opens.
            if (!_networkAddressPass || !_serverPass || !_dateTimePass) return;

            // Only changed groups are copied. Fields of unchanged groups keep whatever
            // DevCfgGlobals held before.
            if (_generalChange)
            {
                DevCfgGlobals.logName = LogicalNameTextbox.Text;
                DevCfgGlobals.location = LocationTextbox.Text;
            }

            if (_networkChange)
            {
                DevCfgGlobals.dataIpaddr = JoinOctets(IpAddr1of4, IpAddr2of4, IpAddr3of4, IpAddr4of4);
                DevCfgGlobals.dataNetmask = JoinOctets(Subnet1of4, Subnet2of4, Subnet3of4, Subnet4of4);
                DevCfgGlobals.dataGateway = JoinOctets(Gateway1of4, Gateway2of4, Gateway3of4, Gateway4of4);
                DevCfgGlobals.dnsSrchpath = SearchPathTextBox.Text;
                DevCfgGlobals.dnsSvr01 = JoinOctets(DnsPrimary1of4, DnsPrimary2of4, DnsPrimary3of4, DnsPrimary4of4);
                DevCfgGlobals.dnsSvr02 = JoinOctets(DnsSecondary1of4, DnsSecondary2of4, DnsSecondary3of4, DnsSecondary4of4);
                DevCfgGlobals.dnsSvr03 = JoinOctets(DnsTertiary1of4, DnsTertiary2of4, DnsTertiary3of4, DnsTertiary4of4);
            }

            if (_serverChange)
            {
                if (Method1RadioButton.IsChecked == true)
                {
                    // _serverChangeMeth tells the prompt which method was copied: 1 for IP address
                    // and port, 2 for FQDN and port.
                    _serverChangeMeth = 1;
                    DevCfgGlobals.svrIpaddr = JoinOctets(Method1IpAddr1of4, Method1IpAddr2of4, Method1IpAddr3of4, Method1IpAddr4of4);
                    DevCfgGlobals.svrPort = Meth1PortTextBox.Text;
                }
                else
                {
                    _serverChangeMeth = 2;
                    DevCfgGlobals.svrFqdn = Method2FqdnTextBox.Text;
                    DevCfgGlobals.svrPort = Meth2PortTextBox.Text;
                }
            }

            // Only a date/time change copies these fields. A time-zone-only change passes the
            // rules above but copies none of them.
            if (_dateTimeChanged)
            {
                // The device takes the hour in 24-hour form
                int hour = int.Parse(HourTextBox.Text) % 12;
                // The modulo maps hour 12 to 0: 12 AM gives 0, 12 PM gives 0+12=12, 1 PM gives 13,
                // and 11 AM gives 11.
                if (AmPmTextBox.Text == "PM") hour += 12;
                DevCfgGlobals.newHour = hour.ToString();
                DevCfgGlobals.newMin = MinuteTextBox.Text;
                DevCfgGlobals.newSec = SecondTextBox.Text;
                // The date shown by the calendar, as ComboBoxCalendar_SelectedDatesChanged stores it
                DateTime date = ComboBoxCalendar.SelectedDate.GetValueOrDefault(DateTime.Today);
                // SelectedDate falls back to today when none is chosen. The parts are written
                // without padding, so month three is "3", not "03".
                DevCfgGlobals.newYear = date.Year.ToString();
                DevCfgGlobals.newMon = date.Month.ToString();
                DevCfgGlobals.newMday = date.Day.ToString();
            }

            // Reached only when every rule has passed. The prompt decides whether anything is
            // actually saved.
            ConfirmChangesWindow(_generalChange, _networkChange, _dateTimeChanged, _timezoneChanged, _serverChangeMeth);
        }

        private void DevCfgCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Close starts the window's normal closing sequence, which ends in OnClosed below.
            Close();
        }

        /// <summary>
        /// The window's threads end with it, so the main window's packet processor gets the queue
        /// back. A direct-IP session ends with the window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Globals.LogTimestamp("DeviceConfiguration->OnClosed()");
            // The stop and clock flags are set before the socket is closed and before
            // base.OnClosed raises the Closed event.
            _shouldStop = true;
            _clockThreadUp = false;
            _stopClock = false;
            _stopPcClock = true;
            // Only CLIENTSOCKET mode closes a connection here; in other modes this method closes
            // nothing.
            if (Globals.COMM_TYPE == "CLIENTSOCKET") Globals.CloseTcpSocket();
            base.OnClosed(e);
        }
    }
}
