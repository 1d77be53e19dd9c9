/*
 * Turns XML replies from a device into values in the DevCfgGlobals statics, then pushes those
 * values onto the WPF controls of the configuration window. Each handler follows the same
 * sequence. If its tab has focus, it refreshes the window state. It then reads the reply's
 * elements in document order, sets the controls through Dispatcher.Invoke with a delegate
 * callback, and turns the OK button off while clearing its change flag. The server and clock
 * handlers raise _initialServer or _initialClock while they fill controls and lower it at the end.
 * The clock handler can also send a timezone-only command 9 message and advance the shared
 * transaction number.
 */
using System;
using System.Text;
using System.Windows;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows.Threading;

namespace CALRILIO
{
    /// <summary>
    /// Partial Class DeviceConfiguration - midtier interconnect
    /// </summary>
    public partial class DeviceConfiguration
    {
        // Parse XML response for system information and populate respective properties
        private void CMD_02_R(string xml)
        {
            // Only when the network tab has focus does this reply update the window state and put
            // _refreshTime back to -1; replies arriving while another tab has focus leave both
            // alone.
            if (_networkTabFocus)
            {
                this.Dispatcher.Invoke(new BooleanCallback(UpdateWindowState), true);
                _refreshTime = -1;
            }

            // XmlReader is forward-only, so the order of the reads below has to match the order of
            // elements in the reply.
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                // Get the hostname
                reader.ReadToFollowing("HOSTNAME");
                // If HOSTNAME is absent, ReadToFollowing leaves the reader at end of input and the
                // read throws, so the hostname and each later positional field fall back to "N/A".
                try { DevCfgGlobals.dataHostname = reader.ReadElementContentAsString(); } catch { DevCfgGlobals.dataHostname = "N/A"; }
                // On an element without attributes, MoveToNextAttribute returns false and leaves
                // the reader where it is.
                reader.MoveToNextAttribute();

                // Get the IP configuration
                try { DevCfgGlobals.dataIpaddr = reader.ReadElementContentAsString(); } catch { DevCfgGlobals.dataIpaddr = "N/A"; }
                reader.MoveToNextAttribute();
                // These values are taken by position, not by name: ReadElementContentAsString
                // reads the element the reader sits on and moves past it, so the address, IP
                // source, netmask and gateway must follow HOSTNAME in exactly this order.
                try { DevCfgGlobals.dataIpcfgsrc = reader.ReadElementContentAsString(); } catch { DevCfgGlobals.dataIpcfgsrc = "N/A"; }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.dataNetmask = reader.ReadElementContentAsString(); } catch { DevCfgGlobals.dataNetmask = "N/A"; }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.dataGateway = reader.ReadElementContentAsString(); } catch { DevCfgGlobals.dataGateway = "N/A"; }
                reader.MoveToNextAttribute();

                // Get the DNS Configuration
                reader.ReadToFollowing("AUTO");
                // ReadToFollowing("AUTO") jumps forward to the DNS block, and the auto flag,
                // search path and three servers are then read by position the same way.
                try { DevCfgGlobals.dnsAuto = reader.ReadElementContentAsString(); } catch { DevCfgGlobals.dnsAuto = "N/A"; }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.dnsSrchpath = reader.ReadElementContentAsString(); } catch { DevCfgGlobals.dnsSrchpath = "N/A"; }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.dnsSvr01 = reader.ReadElementContentAsString(); } catch { DevCfgGlobals.dnsSvr01 = "N/A"; }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.dnsSvr02 = reader.ReadElementContentAsString(); } catch { DevCfgGlobals.dnsSvr02 = "N/A"; }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.dnsSvr03 = reader.ReadElementContentAsString(); } catch { DevCfgGlobals.dnsSvr03 = "N/A"; }
                reader.MoveToNextAttribute();

                // Determine IP Cfg Mode
                if (DevCfgGlobals.dataIpcfgsrc == "static")
                {
                    // The combo box gets index 0 for "static" and 1 for "dhcp"; any other text,
                    // including the "N/A" fallback, leaves it unchanged.
                    MethodComboBox.Dispatcher.Invoke(new IntCallback(SetMethodCombobox), 0);
                }
                else if (DevCfgGlobals.dataIpcfgsrc == "dhcp")
                {
                    MethodComboBox.Dispatcher.Invoke(new IntCallback(SetMethodCombobox), 1);
                }

                // Determine DNS Cfg Mode
                if (DevCfgGlobals.dnsAuto == "True")
                {
                    // The comparison is exact and case-sensitive, so only "True" or "False" change
                    // the radio buttons.
                    AutoDnsRadioButton.Dispatcher.Invoke(new StringCallback(SetAutoDns), "YES");
                }
                else if (DevCfgGlobals.dnsAuto == "False")
                {
                    AutoDnsRadioButton.Dispatcher.Invoke(new StringCallback(SetAutoDns), "NO");
                }

                // Populate textboxes with appropriate data
                IpAddr1of4.Dispatcher.Invoke(new StringCallback(SetIpAddr1of4), GetOctet(DevCfgGlobals.dataIpaddr, 1));
                // GetOctet is called with positions 1 to 4, one per text box, for each address
                // read above.
                IpAddr2of4.Dispatcher.Invoke(new StringCallback(SetIpAddr2of4), GetOctet(DevCfgGlobals.dataIpaddr, 2));
                IpAddr3of4.Dispatcher.Invoke(new StringCallback(SetIpAddr3of4), GetOctet(DevCfgGlobals.dataIpaddr, 3));
                IpAddr4of4.Dispatcher.Invoke(new StringCallback(SetIpAddr4of4), GetOctet(DevCfgGlobals.dataIpaddr, 4));
                Subnet1of4.Dispatcher.Invoke(new StringCallback(SetSubnet1of4), GetOctet(DevCfgGlobals.dataNetmask, 1));
                Subnet2of4.Dispatcher.Invoke(new StringCallback(SetSubnet2of4), GetOctet(DevCfgGlobals.dataNetmask, 2));
                Subnet3of4.Dispatcher.Invoke(new StringCallback(SetSubnet3of4), GetOctet(DevCfgGlobals.dataNetmask, 3));
                Subnet4of4.Dispatcher.Invoke(new StringCallback(SetSubnet4of4), GetOctet(DevCfgGlobals.dataNetmask, 4));
                Gateway1of4.Dispatcher.Invoke(new StringCallback(SetGateway1of4), GetOctet(DevCfgGlobals.dataGateway, 1));
                Gateway2of4.Dispatcher.Invoke(new StringCallback(SetGateway2of4), GetOctet(DevCfgGlobals.dataGateway, 2));
                Gateway3of4.Dispatcher.Invoke(new StringCallback(SetGateway3of4), GetOctet(DevCfgGlobals.dataGateway, 3));
                Gateway4of4.Dispatcher.Invoke(new StringCallback(SetGateway4of4), GetOctet(DevCfgGlobals.dataGateway, 4));
                // The search path goes to its text box whole, without being split.
                SearchPathTextBox.Dispatcher.Invoke(new StringCallback(SetSearchPath), DevCfgGlobals.dnsSrchpath);
                DnsPrimary1of4.Dispatcher.Invoke(new StringCallback(SetDnsPrimary1of4), GetOctet(DevCfgGlobals.dnsSvr01, 1));
                DnsPrimary2of4.Dispatcher.Invoke(new StringCallback(SetDnsPrimary2of4), GetOctet(DevCfgGlobals.dnsSvr01, 2));
                DnsPrimary3of4.Dispatcher.Invoke(new StringCallback(SetDnsPrimary3of4), GetOctet(DevCfgGlobals.dnsSvr01, 3));
                DnsPrimary4of4.Dispatcher.Invoke(new StringCallback(SetDnsPrimary4of4), GetOctet(DevCfgGlobals.dnsSvr01, 4));
                DnsSecondary1of4.Dispatcher.Invoke(new StringCallback(SetDnsSecondary1of4), GetOctet(DevCfgGlobals.dnsSvr02, 1));
                DnsSecondary2of4.Dispatcher.Invoke(new StringCallback(SetDnsSecondary2of4), GetOctet(DevCfgGlobals.dnsSvr02, 2));
                DnsSecondary3of4.Dispatcher.Invoke(new StringCallback(SetDnsSecondary3of4), GetOctet(DevCfgGlobals.dnsSvr02, 3));
                DnsSecondary4of4.Dispatcher.Invoke(new StringCallback(SetDnsSecondary4of4), GetOctet(DevCfgGlobals.dnsSvr02, 4));
                DnsTertiary1of4.Dispatcher.Invoke(new StringCallback(SetDnsTertiary1of4), GetOctet(DevCfgGlobals.dnsSvr03, 1));
                DnsTertiary2of4.Dispatcher.Invoke(new StringCallback(SetDnsTertiary2of4), GetOctet(DevCfgGlobals.dnsSvr03, 2));
                DnsTertiary3of4.Dispatcher.Invoke(new StringCallback(SetDnsTertiary3of4), GetOctet(DevCfgGlobals.dnsSvr03, 3));
                DnsTertiary4of4.Dispatcher.Invoke(new StringCallback(SetDnsTertiary4of4), GetOctet(DevCfgGlobals.dnsSvr03, 4));
                // The OK button is turned off and both change flags are cleared only after every
                // control is filled, so the values just loaded count as unchanged.
                DevCfgOkButton.Dispatcher.Invoke(new StringCallback(EnableOkButton), "OFF");
                _generalChange = false;
                _networkChange = false;
            }
        }

        //Password
        private void CMD_03_r(string xml)
        {
            // A missing CMD-RESULT element or a failed read becomes "FAIL", so any reply other
            // than exactly "OK" takes the failure branch.
            string cmdresult;

            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.ReadToFollowing("CMD-RESULT");
                try { cmdresult = reader.ReadElementContentAsString(); } catch { cmdresult = "FAIL"; }
            }

            if (cmdresult == "OK")
            {
                // Language entry 174 is split on '.' and its first two pieces are shown on two
                // lines. For example, "A. B" shows "A" and " B". The entry must contain a '.',
                // otherwise index 1 does not exist and the call throws.
                string[] clearMessage = Globals.LANGUAGE_TABLE[174].Split('.');
                NewPasswordTextBlock.Dispatcher.Invoke(new StringCallback(SetNewPwdTextBlock_Fg), "GREEN");
                NewPasswordTextBlock.Dispatcher.Invoke(new StringCallback(SetNewPwdTextBlock), clearMessage[0] + "\n" + clearMessage[1]);
                // On success the device is marked unlocked, the status label turns green, and the
                // unlock button and new-password section are disabled.
                LogicalNameTextbox.Dispatcher.Invoke(new BooleanCallback(DeviceLockHandler), true);
                DeviceStatusLabel.Dispatcher.Invoke(new StringCallback(SetDevStatusLabel), "GREEN");
                UnlockButton.Dispatcher.Invoke(new BooleanCallback(UnlockBtn_enable), false);
                NewPasswordButton.Dispatcher.Invoke(new BooleanCallback(EnableNewPasswordSection), false);
            }
            else
            {
                // On failure the red language entry 175 is shown and the new-password section
                // stays enabled, so the password can be tried again.
                NewPasswordTextBlock.Dispatcher.Invoke(new StringCallback(SetNewPwdTextBlock_Fg), "RED");
                NewPasswordTextBlock.Dispatcher.Invoke(new StringCallback(SetNewPwdTextBlock), Globals.LANGUAGE_TABLE[175]);
                NewPasswordButton.Dispatcher.Invoke(new BooleanCallback(EnableNewPasswordSection), true);
            }
        }

        /// <summary>
        /// Reads the server connection reply (method, URL, FQDN, IP address, port) and fills the
        /// method 1 or method 2 controls to match.
        /// </summary>
        private void CMD_04_R(string xml)
        {
            if (_serverTabFocus)
            {
                this.Dispatcher.Invoke(new BooleanCallback(UpdateWindowState), true);
                _refreshTime = -1;
            }
            // _initialServer stays true while the controls below are set and is lowered as the
            // method's last step.
            _initialServer = true;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                // Populate the textboxes with appropriate data
                reader.ReadToFollowing("SVRCONN");
                reader.ReadToFollowing("METH");
                // A single try covers all five reads, so the first failure skips the rest, and
                // those fields keep whatever DevCfgGlobals held before this reply.
                try
                {
                    DevCfgGlobals.svrMeth = reader.ReadElementContentAsString();
                    reader.MoveToNextAttribute();
                    DevCfgGlobals.svrUrl = reader.ReadElementContentAsString();
                    reader.MoveToNextAttribute();
                    DevCfgGlobals.svrFqdn = reader.ReadElementContentAsString();
                    reader.MoveToNextAttribute();
                    DevCfgGlobals.svrIpaddr = reader.ReadElementContentAsString();
                    reader.MoveToNextAttribute();
                    DevCfgGlobals.svrPort = reader.ReadElementContentAsString();
                    reader.MoveToNextAttribute();
                }
                catch { } // do nothing, because we want some of this data to be empty

                //populate controls based on METH read in
                if (DevCfgGlobals.svrMeth == "1")
                {
                    // Method 1 passes the whole svrIpaddr string to each of the four setters,
                    // unlike the network reply, which splits it with GetOctet first; the port
                    // setter takes no argument.
                    Method1RadioButton.Dispatcher.Invoke(new VoidCallback(EnableMethod1RadioButton));
                    Method1IpAddr1of4.Dispatcher.Invoke(new StringCallback(SetMeth1IpAddr1of4), DevCfgGlobals.svrIpaddr);
                    Method1IpAddr2of4.Dispatcher.Invoke(new StringCallback(SetMeth1IpAddr2of4), DevCfgGlobals.svrIpaddr);
                    Method1IpAddr3of4.Dispatcher.Invoke(new StringCallback(SetMeth1IpAddr3of4), DevCfgGlobals.svrIpaddr);
                    Method1IpAddr4of4.Dispatcher.Invoke(new StringCallback(SetMeth1IpAddr4of4), DevCfgGlobals.svrIpaddr);
                    Meth1PortTextBox.Dispatcher.Invoke(new VoidCallback(SetMethod1Port));                    
                }
                else if (DevCfgGlobals.svrMeth == "2")
                {
                    // Method 2 fills only the FQDN box and its port; a METH value other than "1"
                    // or "2" changes no method controls.
                    Method2RadioButton.Dispatcher.Invoke(new VoidCallback(EnableMethod2RadioButton));
                    Method2FqdnTextBox.Dispatcher.Invoke(new StringCallback(SetMeth2FqdnTextBox), DevCfgGlobals.svrFqdn);
                    Meth2PortTextBox.Dispatcher.Invoke(new VoidCallback(SetMethod2Port));
                }
                DevCfgOkButton.Dispatcher.Invoke(new StringCallback(EnableOkButton), "OFF");
                _serverChange = false;
            }

            // After the reader is disposed, the PC IP address check box is cleared.
            Method1PcIpaddrCheckBox.Dispatcher.Invoke(new BooleanCallback(SetMethod1PcIpaddrCheckBox), false);
            DevCfgOkButton.Dispatcher.Invoke(new StringCallback(EnableOkButton), "OFF");
            _serverChange = false;

            _initialServer = false;
        }

        /// <summary>
        /// Reads local time and timezone from the reply, shows them in labels, and, when the
        /// set-clock option is read as true, fills the editable fields and timezone combo box.
        /// </summary>
        private void CMD_09_R(string xml)
        {
            if (_clockTabFocus)
            {
                this.Dispatcher.Invoke(new BooleanCallback(UpdateWindowState), true);
                _refreshTime = -1;
            }
            // _initialClock stays true until the method's last line while the clock controls are
            // set.
            _initialClock = true;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                // Populate the textboxes with appropriate data
                reader.ReadToFollowing("LOCAL-TIME");
                // SEC, MIN, HOUR, MDAY, MON and YEAR are read by position. A failed read is
                // swallowed and leaves that field's previous value in place.
                reader.ReadToFollowing("SEC");
                try { DevCfgGlobals.clkSec = reader.ReadElementContentAsString(); } catch { }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.clkMin = reader.ReadElementContentAsString(); } catch { }
                reader.MoveToNextAttribute();
                try
                {
                    DevCfgGlobals.clkHour = reader.ReadElementContentAsString();
                    // AM or PM is derived from the hour exactly as received.
                    DevCfgGlobals.clkAmPm = GetAmOrPm(DevCfgGlobals.clkHour);
                    ConvertHour(DevCfgGlobals.clkHour);
                }catch { }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.clkMday = reader.ReadElementContentAsString(); } catch { }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.clkMon = reader.ReadElementContentAsString(); } catch { }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.clkYear = reader.ReadElementContentAsString(); } catch { }
                reader.ReadToFollowing("ISDST");
                try { DevCfgGlobals.clkIsdst = reader.ReadElementContentAsString(); } catch { }
                reader.ReadToFollowing("TIMEZONE");
                reader.ReadToFollowing("TZ-ID");
                try { DevCfgGlobals.clkTzId = reader.ReadElementContentAsString(); } catch { }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.clkTzDesc = reader.ReadElementContentAsString(); } catch { }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.clkTzName = reader.ReadElementContentAsString(); } catch { }
                reader.MoveToNextAttribute();
                try { DevCfgGlobals.clkTzVar = reader.ReadElementContentAsString(); } catch { }

                // int.Parse here is outside any try, so a non-numeric hour throws. For AM hours
                // below 10, parsing drops a leading zero, turning "07" into "7" and "00" into "0".
                if (DevCfgGlobals.clkAmPm == "AM" && int.Parse(DevCfgGlobals.clkHour) < 10)
                {
                    DevCfgGlobals.clkHour = int.Parse(DevCfgGlobals.clkHour).ToString();
                }

                // The text of the current-time label uses the hour after this step, with minutes
                // and seconds as received.
                if (DevCfgGlobals.clkHour == "0") DevCfgGlobals.clkHour = "12"; //converting midnight to 12 AM
                CurrentTimeLabel.Dispatcher.Invoke(new StringCallback(SetCurrentTimeLabel), " " + DevCfgGlobals.clkHour + " : " + DevCfgGlobals.clkMin + " : " + DevCfgGlobals.clkSec);
                ClockTimezoneLabel.Dispatcher.Invoke(new StringCallback(SetClockTimezoneLabel), DevCfgGlobals.clkTzName);
                ClockAmPmLabel.Dispatcher.Invoke(new StringCallback(SetClockAmPmLabel), DevCfgGlobals.clkAmPm);
                // The month is passed to GetMonth as received, and the year is shown as the
                // received value plus 1900.
                ClockDateLabel.Dispatcher.Invoke(new StringStringStringCallback(SetClockDateLabel), DevCfgGlobals.clkMday, GetMonth(DevCfgGlobals.clkMon), (int.Parse(DevCfgGlobals.clkYear) + 1900).ToString());

                try {
                    string TZ_VAR = "";
                    // The loop copies every character but the last, so "ESTX" becomes "EST"; an
                    // empty string stays empty because the bound is -1. The trimmed value is the
                    // key into timezonesByVar.
                    for (int i = 0; i < DevCfgGlobals.clkTzVar.Count() - 1; i++)
                        TZ_VAR = TZ_VAR + DevCfgGlobals.clkTzVar[i];        //removes last letter
                    // The trimmed value is stored back into clkTzVar before the lookup, so it
                    // stays trimmed even when the lookup below throws.
                    DevCfgGlobals.clkTzVar = TZ_VAR;
                    // If the key is missing from timezonesByVar, the exception is swallowed, and
                    // clkTzId and clkIsdst keep the values read from the XML.
                    DevCfgGlobals.clkTzId = timezonesByVar[DevCfgGlobals.clkTzVar].id.ToString();
                    DevCfgGlobals.clkIsdst = timezonesByVar[DevCfgGlobals.clkTzVar].dst;
                }catch{                    
                }
                
                // GetDaylightSavings turns the DST flag into the label text, and trailing spaces
                // are added to the result.
                ClockDaylightSavingsLabel.Dispatcher.Invoke(new StringCallback(SetClockDaylightSavingsLabel), GetDaylightSavings(DevCfgGlobals.clkIsdst) + "     ");

                // Invoke is synchronous, so this callback has finished before _updateSetClock is
                // tested below.
                SetClockRadioButton.Dispatcher.Invoke(new VoidCallback(GetSetClockRadioButton_isChecked));

                if (_updateSetClock)
                {
                    // The month is used zero-based: "0" becomes month 1. These parses and the
                    // DateTime constructor are outside any try, so an out-of-range day or month
                    // throws.
                    int year = int.Parse(DevCfgGlobals.clkYear) + 1900;
                    int month = int.Parse(DevCfgGlobals.clkMon) + 1;
                    int date = int.Parse(DevCfgGlobals.clkMday);
                    DateTime DateTimeDevice = new DateTime(year, month, date);

                    // The date text block shows month / day / year using the values computed
                    // above.
                    DateTextBlock.Dispatcher.Invoke(new StringCallback(SetDateTextBox), month + " / " + date + " / " + year);
                    ComboBoxCalendar.Dispatcher.Invoke(new DateTimeCallback(SetComboBoxCalendar), DateTimeDevice);
                    SecondTextBox.Dispatcher.Invoke(new StringCallback(SetSecondTextbox), DevCfgGlobals.clkSec);
                    HourTextBox.Dispatcher.Invoke(new StringCallback(SetHourTextBox), DevCfgGlobals.clkHour);
                    MinuteTextBox.Dispatcher.Invoke(new StringCallback(SetMinuteTextbox), DevCfgGlobals.clkMin);
                    AmPmTextBox.Dispatcher.Invoke(new StringCallback(SetAmPmTextBox), DevCfgGlobals.clkAmPm);

                    // An id of "-1" starts a search of the timezone file. clkTzVar is trimmed by
                    // one more character first; if the earlier trim ran, "ESTX" has become "EST"
                    // and is now "ES".
                    if (DevCfgGlobals.clkTzId == "-1")
                    {
                        string tempString = DevCfgGlobals.clkTzVar;

                        DevCfgGlobals.clkTzVar = ""; //tempString with last character removed
                        for (int i = 0; i < tempString.Length - 1; i++)
                            DevCfgGlobals.clkTzVar = DevCfgGlobals.clkTzVar + tempString[i];

                        // Each line is split on '|' and read as id, description, TZ-VAR and DST
                        // flag at indexes 0 to 3. A line with fewer than four fields throws here,
                        // outside any catch. The reader is closed after the loop.
                        StreamReader timezoneFile = new StreamReader(DevCfgGlobals.TIMEZONE_LANGUAGE_FILE, System.Text.Encoding.Default);
                        string line;
                        string[] timezoneLineItems;

                        while ((line = timezoneFile.ReadLine()) != null)
                        {
                            timezoneLineItems = line.Split('|');
                            // The trimmed clkTzVar is compared with field index 2 of each line;
                            // the first matching line is used and the loop stops.
                            if (DevCfgGlobals.clkTzVar == timezoneLineItems[2])        //TZ_VAR
                            {
                                // The reply is a command 9 message with flag S and TZ-ONLY set to
                                // 1. It carries zeroed time fields and the matched line's id,
                                // description, TZ-VAR and DST value, addressed to _physicalAddress
                                // with the current transaction number.
                                string xmlOutMessage = "<?xml version=\"1.0\"?><MCAST-MSG><HEADER><MSGTYPE><CMD>9</CMD><FLAG>S</FLAG><ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY></SOURCE><DEST><LOG>Dev</LOG><PHY>" + _physicalAddress + "</PHY></DEST><TNS>" + _strTns + "</TNS><TICKET>000000</TICKET></HEADER><DATA><LOCAL-TIME><SEC>00</SEC><MIN>00</MIN><HOUR>0</HOUR><MDAY>0</MDAY><MON>0</MON><YEAR>0000</YEAR><WDAY></WDAY><YDAY></YDAY><ISDST></ISDST></LOCAL-TIME><TIMEZONE><TZ-ID>" + timezoneLineItems[0] + "</TZ-ID><TZ-DESC>" + timezoneLineItems[1] + "</TZ-DESC><TZ-NAME></TZ-NAME><TZ-VAR>" + timezoneLineItems[2] + "</TZ-VAR><TZ-DST-AA>" + timezoneLineItems[3] + "</TZ-DST-AA></TIMEZONE><TZ-ONLY>1</TZ-ONLY></DATA></MCAST-MSG>";
                                // COMM_TYPE picks the sender; any other value sends nothing, yet
                                // the transaction number still advances below.
                                if (Globals.COMM_TYPE == "MULTICAST")
                                {
                                    Globals.SendMessage(xmlOutMessage);
                                }
                                else if (Globals.COMM_TYPE == "CLIENTSOCKET")
                                {
                                    DevCfgGlobals.SendMessage(xmlOutMessage);
                                }
                                // _intTns is incremented before UpdateTns formats it into _strTns,
                                // so the next message carries a new number; this happens only when
                                // a file line matched.
                                _strTns = Globals.UpdateTns(++_intTns);
                                break;
                            }
                        }
                        timezoneFile.Close();
                    }

                    // The file search does not change clkTzId, so the combo box still receives -1
                    // after it. int.Parse throws if the id is not numeric.
                    TimezoneComboBox.Dispatcher.Invoke(new IntCallback(SetTimezoneComboBox), int.Parse(DevCfgGlobals.clkTzId));
                }
            }

            _initialClock = false; //put here to prevent the events from being set while trying to set them back.
        }
    }
}
