/*
 * Validates the IP address, subnet mask and gateway entered as four octet text boxes each, and
 * parses the protocol messages this device window receives. Each rule method checks the box text
 * and, on a violation, paints the offending boxes red with white text and clears
 * _networkAddressPass (or _serverPass when tab is not 0). None of them sets a flag back to true or
 * restores colours, so the rules only add failures and several can mark the same box. The gateway
 * check relies on GetGatewayRange, which turns the address and mask into network and broadcast
 * addresses as 32-character binary strings. DevCfgXmlParser reads each message's header into
 * shared DevCfgGlobals fields, drops messages whose PHY differs from _physicalAddress, and hands
 * the rest to a CMD_xx handler by command and flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.IO.Ports;
using System.Xml;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Media;
namespace CALRILIO
{
    /// <summary>
    /// Interaction logic for DeviceConfiguration.xaml
    /// </summary>
    public partial class DeviceConfiguration : Window
    {
        /// <summary>
        /// Rejects any four-part entry that IPAddress.TryParse cannot read as a dotted address, for
        /// example an empty box giving "192..1.1"; all four boxes are marked because the failure
        /// cannot be pinned to one octet.
        /// </summary>
        private void UniversalAddressRules(TextBox octet1, TextBox octet2, TextBox octet3, TextBox octet4, int tab)
        { // Rules: IpAddress, SubnetMask, Gateway
            SolidColorBrush signal = new SolidColorBrush(Colors.Red);
            SolidColorBrush background = new SolidColorBrush(Colors.White);
            IPAddress add;
            bool result;
            result = IPAddress.TryParse(octet1.Text + "." + octet2.Text + "." + octet3.Text + "." + octet4.Text, out add);
            if (!result)
            {
                // tab 0 is the network tab and its result goes to _networkAddressPass; any other
                // value is charged to _serverPass.
                if (tab == 0)
                    _networkAddressPass = false;
                else
                    _serverPass = false;
                octet1.Background = signal;
                octet1.Foreground = background;
                octet2.Background = signal;
                octet2.Foreground = background;
                octet3.Background = signal;
                octet3.Foreground = background;
                octet4.Background = signal;
                octet4.Foreground = background;
            }

        }
        private void AllIpAddressRules(TextBox octet1, TextBox octet2, TextBox octet3, TextBox octet4, int tab)
        { // Rules: IpAddress, Gateway
            SolidColorBrush signal = new SolidColorBrush(Colors.Red);
            SolidColorBrush background = new SolidColorBrush(Colors.White);
            // A host part ending in 255.255 or in 0.0 is refused whatever the first two octets
            // are.
            if (octet3.Text == "255" && octet4.Text == "255")
            {
                if (tab == 0)
                    _networkAddressPass = false;
                else
                    _serverPass = false;
                octet3.Background = signal; octet3.Foreground = background;
                octet4.Background = signal; octet4.Foreground = background;
            }
            if (octet3.Text == "0" && octet4.Text == "0")
            {
                if (tab == 0)
                    _networkAddressPass = false;
                else
                    _serverPass = false;
                octet3.Background = signal; octet3.Foreground = background;
                octet4.Background = signal; octet4.Foreground = background;
            }
            // The leading pair 0.0 or 255.255 is refused on its own, marking only the first two
            // boxes.
            if (octet1.Text == "0" && octet2.Text == "0")
            {
                if (tab == 0)
                    _networkAddressPass = false;
                else
                    _serverPass = false;
                octet1.Background = signal; octet1.Foreground = background;
                octet2.Background = signal; octet2.Foreground = background;
            }
            if (octet1.Text == "255" && octet2.Text == "255")
            {
                if (tab == 0)
                    _networkAddressPass = false;
                else
                    _serverPass = false;
                octet1.Background = signal; octet1.Foreground = background;
                octet2.Background = signal; octet2.Foreground = background;
            }
            // Any 127.x.x.x address is refused; only the first box is marked.
            if (octet1.Text == "127")
            {
                if (tab == 0)
                    _networkAddressPass = false;
                else
                    _serverPass = false;
                octet1.Background = signal; octet1.Foreground = background;
            }
            if (octet1.Text == "0" && octet2.Text == "0" && octet3.Text == "0" && octet4.Text == "0")
            {
                if (tab == 0)
                    _networkAddressPass = false;
                else
                    _serverPass = false;
                octet1.Background = signal; octet1.Foreground = background;
                octet2.Background = signal; octet2.Foreground = background;
                octet3.Background = signal; octet3.Foreground = background;
                octet4.Background = signal; octet4.Foreground = background;
            }
            if (octet1.Text == "255" && octet2.Text == "255" && octet3.Text == "255" && octet4.Text == "255")
            {
                if (tab == 0)
                    _networkAddressPass = false;
                else
                    _serverPass = false;
                octet1.Background = signal; octet1.Foreground = background;
                octet2.Background = signal; octet2.Foreground = background;
                octet3.Background = signal; octet3.Foreground = background;
                octet4.Background = signal; octet4.Foreground = background;
            }

            // int.Parse throws on non-numeric text; the empty catch then skips this rule, leaving
            // such input to UniversalAddressRules.
            try
            {
                if (int.Parse(octet1.Text) >= 224)
                {
                    if (tab == 0)
                        _networkAddressPass = false;
                    else
                        _serverPass = false;
                    octet1.Background = signal; octet1.Foreground = background;
                }
            }
            catch { }
        }
        /// <summary>
        /// Runs the four mask rules in order; all write only _networkAddressPass, so the mask
        /// counts against the network tab.
        /// </summary>
        private void AllSubnetRules(TextBox octet1, TextBox octet2, TextBox octet3, TextBox octet4)
        {
            SubnetRule1(octet1, octet2, octet3, octet4);
            SubnetRule2(octet1, octet2, octet3, octet4);
            SubnetRule3(octet1, octet2, octet3, octet4);
            SubnetRule4(octet1, octet2, octet3, octet4);
        }
        /// <summary>
        /// Each octet on its own must be a value whose binary form is a run of ones followed by
        /// zeros.
        /// </summary>
        private void SubnetRule1(TextBox octet1, TextBox octet2, TextBox octet3, TextBox octet4)
        {
            SolidColorBrush signal = new SolidColorBrush(Colors.Red);
            SolidColorBrush background = new SolidColorBrush(Colors.White);

            List<TextBox> subnetTb = new List<TextBox>();
            subnetTb.Add(octet1);
            subnetTb.Add(octet2);
            subnetTb.Add(octet3);
            subnetTb.Add(octet4);

            // These nine strings are exactly the byte values 00000000, 10000000, 11000000 up to
            // 11111111.
            List<string> subnetRange = new List<string>();
            subnetRange.Add("0");
            subnetRange.Add("128");
            subnetRange.Add("192");
            subnetRange.Add("224");
            subnetRange.Add("240");
            subnetRange.Add("248");
            subnetRange.Add("252");
            subnetRange.Add("254");
            subnetRange.Add("255");

            for (int i = 0; i < subnetTb.Count; i++)
            {
                bool pass = false;
                for (int j = 0; j < subnetRange.Count; j++)
                {
                    if (subnetTb[i].Text == subnetRange[j])
                    {
                        pass = true;
                        break;
                    }
                }

                if (!pass)
                {
                    subnetTb[i].Background = signal;
                    subnetTb[i].Foreground = background;
                    _networkAddressPass = false;
                }
            }
        }
        private void SubnetRule2(TextBox octet1, TextBox octet2, TextBox octet3, TextBox octet4)
        {
            SolidColorBrush signal = new SolidColorBrush(Colors.Red);
            SolidColorBrush background = new SolidColorBrush(Colors.White);
            if (octet2.Text != "0")
                if (octet1.Text != "255")
                {
                    _networkAddressPass = false;
                    octet1.Background = signal;
                    octet1.Foreground = background;
                }
            if (octet3.Text != "0")
            {
                if (octet1.Text != "255")
                {
                    _networkAddressPass = false;
                    octet1.Background = signal;
                    octet1.Foreground = background;
                }
                if (octet2.Text != "255")
                {
                    _networkAddressPass = false;
                    octet2.Background = signal;
                    octet2.Foreground = background;
                }
            }
            // When octet 4 is non-zero, each of the first three boxes that is not 255 is marked
            // individually.
            if (octet4.Text != "0")
                if (octet1.Text != "255" || octet2.Text != "255" || octet3.Text != "255")
                {
                    if (octet1.Text != "255")
                    {
                        _networkAddressPass = false;
                        octet1.Background = signal;
                        octet1.Foreground = background;
                    }
                    if (octet2.Text != "255")
                    {
                        _networkAddressPass = false;
                        octet2.Background = signal;
                        octet2.Foreground = background;
                    }
                    if (octet3.Text != "255")
                    {
                        _networkAddressPass = false;
                        octet3.Background = signal;
                        octet3.Foreground = background;
                    }
                }

        }
        private void SubnetRule3(TextBox octet1, TextBox octet2, TextBox octet3, TextBox octet4)
        {
            SolidColorBrush signal = new SolidColorBrush(Colors.Red);
            SolidColorBrush background = new SolidColorBrush(Colors.White);
            if (octet1.Text != "255")
            {
                if (octet2.Text != "0")
                {
                    _networkAddressPass = false;
                    octet2.Background = signal;
                    octet2.Foreground = background;
                }
                if (octet3.Text != "0")
                {
                    _networkAddressPass = false;
                    octet3.Background = signal;
                    octet3.Foreground = background;
                }
                if (octet4.Text != "0")
                {
                    _networkAddressPass = false;
                    octet4.Background = signal;
                    octet4.Foreground = background;
                }
            }
            if (octet2.Text != "255")
            {
                if (octet3.Text != "0")
                {
                    _networkAddressPass = false;
                    octet3.Background = signal;
                    octet3.Foreground = background;
                }
                if (octet4.Text != "0")
                {
                    _networkAddressPass = false;
                    octet4.Background = signal;
                    octet4.Foreground = background;
                }
            }
            if (octet3.Text != "255")
            {
                if (octet4.Text != "0")
                {
                    _networkAddressPass = false;
                    octet4.Background = signal;
                    octet4.Foreground = background;
                }
            }
        }
        /// <summary>
        /// Refuses a mask whose first octet is 0 and masks ending in 254 or 255, which leave at
        /// most one host bit.
        /// </summary>
        private void SubnetRule4(TextBox octet1, TextBox octet2, TextBox octet3, TextBox octet4)
        {
            SolidColorBrush signal = new SolidColorBrush(Colors.Red);
            SolidColorBrush background = new SolidColorBrush(Colors.White);
            if (octet1.Text == "0")
            {
                _networkAddressPass = false;
                octet1.Background = signal;
                octet1.Foreground = background;
            }
            if (octet4.Text == "254" || octet4.Text == "255")
            {
                _networkAddressPass = false;
                octet4.Background = signal;
                octet4.Foreground = background;
            }
        }
        /// <summary>
        /// Left-pads a binary string with zeros to eight characters, e.g. "101" becomes "00000101";
        /// strings of eight or more characters come back unchanged.
        /// </summary>
        private string MakeIt8bit(string binary)
        {
            string temp = "";
            for (int i = 0; i < (8 - binary.Length); i++)
                temp += "0";
            temp += binary;
            return temp;
        }
        private string ConvertToBinary(TextBox tb1, TextBox tb2, TextBox tb3, TextBox tb4)
        {
            string octet1, octet2, octet3, octet4;

            octet1 = MakeIt8bit(Convert.ToString(int.Parse(tb1.Text), 2));
            octet2 = MakeIt8bit(Convert.ToString(int.Parse(tb2.Text), 2));
            octet3 = MakeIt8bit(Convert.ToString(int.Parse(tb3.Text), 2));
            octet4 = MakeIt8bit(Convert.ToString(int.Parse(tb4.Text), 2));

            return octet1 + octet2 + octet3 + octet4;
        }
        /// <summary>
        /// Returns the network address and broadcast address of the entered IP and mask as
        /// 32-character bit strings, index 0 and index 1.
        /// </summary>
        private List<string> GetGatewayRange()
        {
            try
            {
                string ipBinary, netBinary;
                ipBinary = ConvertToBinary(IpAddr1of4, IpAddr2of4, IpAddr3of4, IpAddr4of4);
                netBinary = ConvertToBinary(Subnet1of4, Subnet2of4, Subnet3of4, Subnet4of4);

                int hostBits = 0;
                for (int i = 0; i < 32; i++)
                    if (netBinary[i] == 48)
                        hostBits += 1;
                int hostCount = (int)(Math.Pow(2, hostBits));

                string netIpAddress = "";
                for (int i = 0; i < 32; i++)
                {
                    if (ipBinary[i] == 49 && netBinary[i] == 49)
                        netIpAddress += "1";
                    else
                        netIpAddress += "0";
                }

                string binaryHostCount = Convert.ToString(hostCount, 2);
                int lowSum;
                int netHigh, netLow, usable;
                string highBits = "", lowBits = "";
                // The broadcast address is network + hostCount - 1, worked out in two 16-bit
                // halves.
                netHigh = Convert.ToInt32(netIpAddress.Substring(0, 16), 2);
                netLow = Convert.ToInt32(netIpAddress.Substring(16, 16), 2);
                // usable is hostCount - 1, the all-ones host part; the round trip through
                // binaryHostCount leaves the value unchanged.
                usable = Convert.ToInt32(binaryHostCount, 2) - 1;
                lowSum = netLow + usable;

                lowBits = Convert.ToString(lowSum, 2);
                if (lowBits.Length > 16)
                {
                    string carryBits = "";
                    for (int i = 0; i < (lowBits.Length - 16); i++)
                        carryBits += lowBits[i];
                    int carry = Convert.ToInt32(carryBits, 2);
                    highBits = Convert.ToString(netHigh + carry, 2);
                    lowBits = lowBits.Substring(1, 16);
                }
                else if (lowBits.Length < 16)
                {
                    string temp = "";
                    for (int i = 0; i < (16 - lowBits.Length); i++)
                        temp += "0";
                    lowBits = temp + lowBits;
                    highBits = Convert.ToString(netHigh, 2);
                }
                else
                    highBits = Convert.ToString(netHigh, 2);

                // Pads the high half so the result is always 32 characters.
                if (highBits.Length < 16)
                {
                    string temp = "";
                    for (int i = 0; i < (16 - highBits.Length); i++)
                        temp += "0";
                    highBits = temp + highBits;
                }

                string broadcastAddress = highBits + lowBits;

                List<string> range = new List<string>();
                range.Add(netIpAddress);
                range.Add(broadcastAddress);
                return range;
            }
            catch
            {
                List<string> range = new List<string>();
                range.Add("00000000000000000000000000000000");
                range.Add("11111111111111111111111111111111");
                return range;
            }
        }
        /// <summary>
        /// Checks the gateway boxes against the range from GetGatewayRange, failing
        /// _networkAddressPass when the gateway equals either end or falls outside it.
        /// </summary>
        private void CheckGatewayRange(List<String> range)
        {
            try
            {
                SolidColorBrush signal = new SolidColorBrush(Colors.Red);
                SolidColorBrush background = new SolidColorBrush(Colors.White);

                // Decodes both bit strings back into decimal octets: octet1 to octet4 from the
                // network address, octet5 to octet8 from the broadcast address.
                int octet1 = Convert.ToInt32(range[0].Substring(0, 8), 2);
                int octet2 = Convert.ToInt32(range[0].Substring(8, 8), 2);
                int octet3 = Convert.ToInt32(range[0].Substring(16, 8), 2);
                int octet4 = Convert.ToInt32(range[0].Substring(24, 8), 2);

                int octet5 = Convert.ToInt32(range[1].Substring(0, 8), 2);
                int octet6 = Convert.ToInt32(range[1].Substring(8, 8), 2);
                int octet7 = Convert.ToInt32(range[1].Substring(16, 8), 2);
                int octet8 = Convert.ToInt32(range[1].Substring(24, 8), 2);

                int gate1, gate2, gate3, gate4;
                gate1 = int.Parse(Gateway1of4.Text);
                gate2 = int.Parse(Gateway2of4.Text);
                gate3 = int.Parse(Gateway3of4.Text);
                gate4 = int.Parse(Gateway4of4.Text);

                // A gateway equal to the network or broadcast address is refused, but only the
                // first gateway box is marked.
                if (gate1 == octet1 && gate2 == octet2 && gate3 == octet3 && gate4 == octet4)
                {
                    _networkAddressPass = false;
                    Gateway1of4.Background = signal;
                    Gateway1of4.Foreground = background;
                }
                else if (gate1 == octet5 && gate2 == octet6 && gate3 == octet7 && gate4 == octet8)
                {
                    _networkAddressPass = false;
                    Gateway1of4.Background = signal;
                    Gateway1of4.Foreground = background;
                }
                // Compares octet by octet, stopping at the first octet that leaves its [network,
                // broadcast] bounds; any such octet marks all four gateway boxes. A non-numeric
                // gateway box throws in int.Parse above and the empty catch leaves the flag
                // untouched.
                bool outOfRange = false;
                if (gate1 < octet1 || gate1 > octet5)
                    outOfRange = true;
                else if (gate2 < octet2 || gate2 > octet6)
                    outOfRange = true;
                else if (gate3 < octet3 || gate3 > octet7)
                    outOfRange = true;
                else if (gate4 < octet4 || gate4 > octet8)
                    outOfRange = true;

                if (outOfRange)
                {
                    _networkAddressPass = false;
                    Gateway1of4.Background = signal;
                    Gateway1of4.Foreground = background;
                    Gateway2of4.Background = signal;
                    Gateway2of4.Foreground = background;
                    Gateway3of4.Background = signal;
                    Gateway3of4.Foreground = background;
                    Gateway4of4.Background = signal;
                    Gateway4of4.Foreground = background;
                }
            }
            catch 
            { }
        }
        /// <summary>
        /// Entry point for each received string: it is first passed through
        /// Globals.DecryptionHandler, then either answered as a handshake or read as a protocol XML
        /// message.
        /// </summary>
        private void DevCfgXmlParser(string xmlString)
        {   // RECEIVED A SIGNAL BYTE
            xmlString= Globals.DecryptionHandler(xmlString);
            if (xmlString.IndexOf("[Direct-IP Server]") != -1)
            {   // DEVELOPER MUST CONFIRM THEY ARE CONNECTED TO THE CORRECT SOFTWARE
                DevCfgGlobals.SendMessage("[Direct-IP Client]");
            }
            else
            {   // THIS IS A VALID PROTOCOL XML STRING
                try
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(xmlString)))
                    {   // READ THE HEADER INTO VARIABLES
                        // The header values go into shared DevCfgGlobals fields and are
                        // overwritten by every message; a missing or unreadable element becomes
                        // "N/A" instead of stopping the parse.
                        reader.ReadToFollowing("CMD");
                        try { DevCfgGlobals.hdrMsgCmd = reader.ReadElementContentAsString(); }
                        catch { DevCfgGlobals.hdrMsgCmd = "N/A"; }
                        // After CMD has been read, the flag is taken from the element the reader
                        // lands on next.
                        reader.MoveToNextAttribute();
                        try { DevCfgGlobals.hdrMsgFlag = reader.ReadElementContentAsString(); }
                        catch { DevCfgGlobals.hdrMsgFlag = "N/A"; }
                        reader.ReadToFollowing("PHY");
                        try { DevCfgGlobals.hdrSrcPhy = reader.ReadElementContentAsString(); }
                        catch { DevCfgGlobals.hdrSrcPhy = "N/A"; }
                        // A message from another device's physical address is not handled here; a
                        // 01/R message of that kind is added to Globals.AUTOREFRESHLIST before
                        // returning.
                        if (DevCfgGlobals.hdrSrcPhy != _physicalAddress)
                        {
                            if(DevCfgGlobals.hdrMsgCmd == "01" && DevCfgGlobals.hdrMsgFlag == "R")
                                Globals.AUTOREFRESHLIST.Add(xmlString);
                            return; // THIS XML STRING NOT INTENDED FOR THIS WINDOW, RETURN
                        }
                    }

                    // Dispatch runs after the header reader is disposed, and each handler parses
                    // the whole string again. The match is case-sensitive, so command 03 needs a
                    // lowercase "r". 01/R is taken only while _accept01R is set, and CMD_01_R
                    // clears it. Exceptions from any handler are swallowed by the catch below.
                    if (DevCfgGlobals.hdrMsgCmd == "01" && DevCfgGlobals.hdrMsgFlag == "R" && _accept01R) CMD_01_R(xmlString);
                    else if (DevCfgGlobals.hdrMsgCmd == "02" && DevCfgGlobals.hdrMsgFlag == "R") CMD_02_R(xmlString);
                    else if (DevCfgGlobals.hdrMsgCmd == "03" && DevCfgGlobals.hdrMsgFlag == "r") CMD_03_r(xmlString);
                    else if (DevCfgGlobals.hdrMsgCmd == "04" && DevCfgGlobals.hdrMsgFlag == "R") CMD_04_R(xmlString);
                    else if (DevCfgGlobals.hdrMsgCmd == "09" && DevCfgGlobals.hdrMsgFlag == "R") CMD_09_R(xmlString);
                    else if (DevCfgGlobals.hdrMsgCmd == "11" && DevCfgGlobals.hdrMsgFlag == "R") CMD_11_R(xmlString);
                }
                catch { }
            }
        }
        /// <summary>
        /// Applies a 01/R general-info reply: stores its values in DevCfgGlobals, shows the logical
        /// name and location, turns the OK button off and clears the change flags.
        /// </summary>
        private void CMD_01_R(string xml)
        {   // GENERAL INFO
            // UpdateWindowState(true) runs on the window's dispatcher, and _refreshTime is set to
            // -1 only when the general tab has focus.
            if (_generalTabFocus)
            {
                Dispatcher.Invoke(new BooleanCallback(UpdateWindowState), true);
                _refreshTime = -1;
            }
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {   // READ THE XML AND STORE EACH VALUE
                reader.ReadToFollowing("ENCRYPTION");
                try { DevCfgGlobals.devicePwd = reader.ReadElementContentAsString(); }
                catch { } 
                // The board type is read from the element the reader reaches after ENCRYPTION; the
                // text "SMS" stores 1 and anything else 0.
                try { reader.MoveToNextAttribute(); }
                catch { }
                // Unlike the name and location below, a failed read here keeps the earlier
                // devicePwd and boardType values instead of writing "N/A".
                try { DevCfgGlobals.boardType = reader.ReadElementContentAsString() == "SMS" ? 1 : 0; }
                catch { }
                reader.ReadToFollowing("LOG-NAME");
                try { DevCfgGlobals.logName = reader.ReadElementContentAsString(); }
                catch { DevCfgGlobals.logName = "N/A"; }
                reader.ReadToFollowing("LOCATION");
                try { DevCfgGlobals.location = reader.ReadElementContentAsString(); }
                catch { DevCfgGlobals.location = "N/A"; }


                // Dispatcher.Invoke runs these setters on the controls' UI thread and waits for
                // each one, so the boxes already show the new values when the flags below are
                // cleared.
                LogicalNameTextbox.Dispatcher.Invoke(new StringCallback(SetLogicalName), DevCfgGlobals.logName);
                LocationTextbox.Dispatcher.Invoke(new StringCallback(SetLocation), DevCfgGlobals.location);
                DevCfgOkButton.Dispatcher.Invoke(new StringCallback(EnableOkButton), "OFF");

                // Clearing _accept01R makes DevCfgXmlParser ignore later 01/R replies for this
                // window until the flag is set again.
                _generalChange = false; _networkChange = false; _accept01R = false;
            }
        }
    }
}
