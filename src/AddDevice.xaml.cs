/*
 * Takes a device address as four octet text boxes, checks it against fixed address rules, then on
 * a background thread pings it, opens a TCP connection, sends Globals.CMD_01_Q and parses the XML
 * reply into the shared ClientGlobals.CLIENT_DEVICE record. Control runs from a Connect click or
 * Return key through GeneralIpAddressRules, AttemptConnection, XmlParser and CMD_01_R. All UI
 * changes from worker threads go through Dispatcher.Invoke. On success the connection is kept in
 * Globals, a ClientListener thread starts and the window closes. On failure
 * CLIENT_DEVICE.ipAddress is left null, which callers read as no device added.
 */
#region

using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Input;
using System.Xml;

#endregion

namespace CALRILIO
{
    public partial class AddDevice : System.Windows.Window
    {
        /// <summary>
        /// Win32 index for the window style word and the style bit for the system menu, used with
        /// GetWindowLong and SetWindowLong.
        /// </summary>
        const int GWL_STYLE = -16;
        const uint MF_BYCOMMAND = 0x00000000;
        const uint MF_BYPOSITION = 0x00000400;
        const uint SC_CLOSE = 0xF060;
        const int WS_SYSMENU = 0x00080000;

        /// <summary>
        /// Runs once the native window exists; before this point WindowInteropHelper has no handle
        /// to change.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            var hwnd = new WindowInteropHelper(this).Handle;

            IntPtr hMenu = GetSystemMenu(hwnd, false);

            //Disables window x button.
            // Clearing WS_SYSMENU removes the whole system menu, including the title-bar close
            // button, so the window can only be left through Cancel or a successful connection.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// Style values are read and written as 32-bit ints through these two imports.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        //Handles network verification.
        private static bool _attemptingConnection;
        /// <summary>
        /// Result of the address checks for the current attempt: set by IPAddress.TryParse, then
        /// only ever cleared by AllIpAddressRules.
        /// </summary>
        private volatile bool _networkAddressPass = true;
        /// <summary>
        /// Created anew on each attempt because a Thread object can be started only once.
        /// </summary>
        private Thread _disableButtons;
        public AddDevice()
        {
            InitializeComponent();
            // Cleared first so a value left by an earlier dialog is not taken as this dialog's
            // result.
            ClientGlobals.CLIENT_DEVICE.ipAddress = null;

            Title = Globals.LANGUAGE_TABLE[149];
            FirstLabel.Content = Globals.LANGUAGE_TABLE[150];
            ConnectButton.Content = Globals.LANGUAGE_TABLE[154];
            CancelButton.Content = Globals.LANGUAGE_TABLE[155];
            SupportedHardwareButton.Content = Globals.LANGUAGE_TABLE[157];
        }
        private void EnableWindow()
        {
            IsEnabled = true;
        }
        private void DisableWindow()
        {
            IsEnabled = false;
        }
        /// <summary>
        /// Runs on a background thread; IsEnabled must be set on the UI thread, hence
        /// Dispatcher.Invoke, and the whole window stays disabled for 3000 ms.
        /// </summary>
        private void TemporaryDisable()
        {
            Dispatcher.Invoke(new Action(DisableWindow), null);
            Thread.Sleep(3000);
            Dispatcher.Invoke(new Action(EnableWindow), null);
        }
        private void GeneralIpAddressRules()
        {
            _disableButtons=new Thread(TemporaryDisable);
            _disableButtons.IsBackground = true;
            // Leading zeros are stripped so the literal compares in AllIpAddressRules match, e.g.
            // "007" becomes "7" and "000" becomes "0".
            RemoveZeroes(IpAddr1of4);
            RemoveZeroes(IpAddr2of4);
            RemoveZeroes(IpAddr3of4);
            RemoveZeroes(IpAddr4of4);

            _networkAddressPass = true;
                
            //Does the IP address look like a valid ip address?
            IPAddress ipNumber;
            _networkAddressPass = IPAddress.TryParse(IpAddr1of4.Text + "." + IpAddr2of4.Text + "." + IpAddr3of4.Text + "." + IpAddr4of4.Text,
                out ipNumber);

            //Checks for 255, 0, 127 ip addresses.
            AllIpAddressRules(IpAddr1of4, IpAddr2of4, IpAddr3of4, IpAddr4of4);
            AllIpAddressRules(IpAddr1of4, IpAddr2of4, IpAddr3of4, IpAddr4of4);
            AllIpAddressRules(IpAddr1of4, IpAddr2of4, IpAddr3of4, IpAddr4of4);
            AllIpAddressRules(IpAddr1of4, IpAddr2of4, IpAddr3of4, IpAddr4of4);

            if (_networkAddressPass)
            {
                this._disableButtons.Start();

                ConnectionLabel.Foreground = new SolidColorBrush(Colors.Black);
                ConnectionLabel.Content = Globals.LANGUAGE_TABLE[151];
                ConnectButton.IsEnabled = false;
                SupportedHardwareButton.IsEnabled = false;
                // The parsed address in its normalised text form is the value AttemptConnection
                // reads back from the shared record.
                ClientGlobals.CLIENT_DEVICE.ipAddress = ipNumber.ToString();

                // Ping and connect run off the UI thread; as a background thread it does not keep
                // the process alive on exit.
                var pingAddr = new Thread(AttemptConnection) {IsBackground = true};
                pingAddr.Start();
            }
            else
            {
                // Clearing the guard lets the Return key start a new attempt after a rejected
                // address.
                _attemptingConnection = false;
                ConnectionLabel.Content = Globals.LANGUAGE_TABLE[152];
            }
        }
        bool PingAddress(string ipaddress)
        {
            Ping pingSender = new Ping();
            PingReply reply;
            // A ping that cannot be sent at all (no network) counts as unreachable too.
            try { reply = pingSender.Send(ipaddress); } catch { return false; }
            // Compares the status name, so only IPStatus.Success counts as reachable.
            if(reply.Status.ToString() == "Success")
                return true;
            return false;
        }
        /// <summary>
        /// Worker-thread body: ping first, then connect, query and parse; every exit path clears
        /// _attemptingConnection and, on failure, reports a message through UpdateConnectionLabel.
        /// </summary>
        private void AttemptConnection()
        {
            bool pingResult = PingAddress(ClientGlobals.CLIENT_DEVICE.ipAddress);
            if (!pingResult)
            {
                this.Dispatcher.Invoke(new StringCallback(UpdateConnectionLabel), Globals.LANGUAGE_TABLE[156]);
                _attemptingConnection = false;
                return;
            }
           
            // Blanks the record so nothing from a previous device survives; an empty phyAddr is
            // the failure test used after parsing.
            ClientGlobals.CLIENT_DEVICE.deviceType = "";
            ClientGlobals.CLIENT_DEVICE.serialNo = "";
            ClientGlobals.CLIENT_DEVICE.serverConfig = "";
            ClientGlobals.CLIENT_DEVICE.status = "";
            ClientGlobals.CLIENT_DEVICE.deviceId = "";
            ClientGlobals.CLIENT_DEVICE.phyAddr = "";
            ClientGlobals.CLIENT_DEVICE.logName = "";
            ClientGlobals.CLIENT_DEVICE.location = "";
            ClientGlobals.CLIENT_DEVICE.timezone = "";
            ClientGlobals.CLIENT_DEVICE.kernel = "";

            // Try connecting.
            try
            {
                // Client and stream are kept in Globals so the listener thread started below works
                // on this same connection.
                Globals.CLIENT = new TcpClient();
                Globals.CLIENT.Connect(IPAddress.Parse(ClientGlobals.CLIENT_DEVICE.ipAddress), 30131);

                Globals.STREAM = Globals.CLIENT.GetStream();
                byte[] dataToSend = Encoding.ASCII.GetBytes(Globals.CMD_01_Q);

                Globals.STREAM.Write(dataToSend, 0, dataToSend.Length);
                // The buffer is reused to receive: one Read returns whatever bytes have arrived,
                // up to 6144.
                dataToSend = new byte[6144];

                int byteRead = Globals.STREAM.Read(dataToSend, 0, dataToSend.Length);
                // Only the byteRead bytes are decoded, so the rest of the buffer is ignored.
                string xmlString = Encoding.ASCII.GetString(dataToSend, 0, byteRead);

                XmlParser(xmlString);

                // No 01 reply was read (phyAddr is set only from one): the attempt failed
                if (ClientGlobals.CLIENT_DEVICE.phyAddr == "") throw new InvalidDataException();

                new Thread(Globals.ClientListener) {IsBackground = true}.Start();
                // Close must run on the UI thread.
                Dispatcher.Invoke(new VoidCallback(CloseWindow), null);
                _attemptingConnection = false;
            }
            catch
            {
                // Any failure in connect, read or parsing closes the connection and clears the
                // address, so callers see a null ipAddress as "no device added".
                if (Globals.CLIENT != null) Globals.CLIENT.Close();
                ClientGlobals.CLIENT_DEVICE.ipAddress = null;
                this.Dispatcher.Invoke(new StringCallback(UpdateConnectionLabel),Globals.LANGUAGE_TABLE[153]);
                _attemptingConnection = false;
            }
        }
        private void writetestbox(string str)
        {
            testbox.AppendText("\n" + str);
        }
        /// <summary>
        /// Called through the Dispatcher with the message to show; turns the label red and gives
        /// the user back both buttons.
        /// </summary>
        private void UpdateConnectionLabel(string content)
        {
            ConnectButton.IsEnabled = true;
            ConnectionLabel.Content = content;
            ConnectionLabel.Foreground = new SolidColorBrush(Colors.Red);
            SupportedHardwareButton.IsEnabled = true;
        }
        /// <summary>
        /// COMM_TYPE is set before closing so code that acts after the dialog closes sees the
        /// socket mode.
        /// </summary>
        private void CloseWindow()
        {
            //Do not close this connection.
            Globals.COMM_TYPE = "CLIENTSOCKET";
            Close();   
        }

        /// <summary>
        /// After finding CMD, fields are taken by position: each ReadElementContentAsString
        /// consumes one element and the next read takes the one after it. Any read that fails
        /// leaves that field's default. The record is filled only when CMD is "01" and the flag is
        /// "R"; otherwise phyAddr stays empty and AttemptConnection fails the attempt.
        /// </summary>
        private void XmlParser(string xmlString)
        {
            try
            {
                // Defaults used when an element is missing or unreadable: encryption "NO" means
                // unencrypted.
                string cmd = "N/A", flag = "N/A", encryption = "NO", boardType = "VBB", phyAddr = "N/A";

                StringReader sr = new StringReader(xmlString);
                using (XmlReader xmlReader = XmlReader.Create(sr))
                {
                    try { xmlReader.ReadToFollowing("CMD"); }
                    catch { }

                    try { cmd = xmlReader.ReadElementContentAsString(); }
                    catch { cmd = "N/A"; }

                    try   { xmlReader.MoveToNextAttribute(); }
                    catch { }

                    try { flag = xmlReader.ReadElementContentAsString(); }
                    catch   { flag = "N/A"; }

                    try   { xmlReader.MoveToNextAttribute(); }
                    catch { }

                    try { encryption = xmlReader.ReadElementContentAsString(); }
                    catch   { encryption = "NO"; }

                    try { xmlReader.MoveToNextAttribute(); }
                    catch { }

                    try { boardType = xmlReader.ReadElementContentAsString(); }
                    catch { boardType = "VBB"; }

                    try { xmlReader.ReadToFollowing("PHY"); }
                    catch { }

                    try { phyAddr = xmlReader.ReadElementContentAsString(); }
                    catch { phyAddr = "N/A"; }

                    // Any value other than "NO" counts as encrypted, and a missing element falls
                    // back to "NO".
                    bool encrypted = encryption != "NO";

                    // ENCRYPTION holds the device's stored password cipher and the element after
                    // it the board type; they land in pwd and boardType by position.
                    if (cmd == "01" && flag == "R")
                        CMD_01_R(xmlString, phyAddr, encrypted, encryption, boardType);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Formats phyAddr into the dashed device ID and fills the record from a second, positional
        /// pass over the same reply. Example: "0011223344AB" fills the 17-character template pair
        /// by pair, and j++ skips each dash, giving "00-11-22-33-44-AB". A phyAddr under 12
        /// characters (such as the "N/A" default) throws here; XmlParser's outer catch swallows it,
        /// phyAddr stays empty, and the attempt fails.
        /// </summary>
        private void CMD_01_R(string xml, string phyAddr, bool encrypt, string pwd, string boardType)
        {
            ClientGlobals.CLIENT_DEVICE.encrypted = encrypt;

            int i = 0, j = 0;
            StringBuilder deviceId = new StringBuilder("  -  -  -  -  -  ");

            for (var x = 0; x < 6; x++)
            {
                for (var y = 0; y < 2; y++)
                    deviceId[j++] = phyAddr[i++];
                j++;
            }
            ClientGlobals.CLIENT_DEVICE.phyAddr = phyAddr;
            ClientGlobals.CLIENT_DEVICE.status = "Ready";
            ClientGlobals.CLIENT_DEVICE.deviceId = deviceId.ToString();
            ClientGlobals.CLIENT_DEVICE.password = pwd;
            ClientGlobals.CLIENT_DEVICE.boardType = boardType;

            // A new reader is needed because the first one has already moved past these elements.
            XmlReader xmlR = XmlReader.Create(new StringReader(xml));
            using (xmlR)
            {
                // prodId and signal are read to step past their elements; the values are not
                // stored.
                string prodId, signal, numAddr;

                xmlR.ReadToFollowing("PROD-ID");

                try { prodId = xmlR.ReadElementContentAsString(); } 
                catch { prodId = "N/A"; }

                xmlR.MoveToNextAttribute();

                try { ClientGlobals.CLIENT_DEVICE.deviceType = xmlR.ReadElementContentAsString(); } 
                catch { ClientGlobals.CLIENT_DEVICE.deviceType = "N/A"; }

                xmlR.MoveToNextAttribute();

                try { signal = xmlR.ReadElementContentAsString(); } 
                catch { signal = "N/A"; }

                xmlR.MoveToNextAttribute();

                try { ClientGlobals.CLIENT_DEVICE.logName = xmlR.ReadElementContentAsString(); } 
                catch { ClientGlobals.CLIENT_DEVICE.logName = "N/A"; }

                xmlR.MoveToNextAttribute();

                try { ClientGlobals.CLIENT_DEVICE.serialNo = xmlR.ReadElementContentAsString(); } 
                catch { ClientGlobals.CLIENT_DEVICE.serialNo = "N/A"; }

                xmlR.ReadToFollowing("LOCATION");

                try { ClientGlobals.CLIENT_DEVICE.location = xmlR.ReadElementContentAsString(); } 
                catch { ClientGlobals.CLIENT_DEVICE.location = "N/A"; }

                xmlR.MoveToNextAttribute();

                try { ClientGlobals.CLIENT_DEVICE.timezone = xmlR.ReadElementContentAsString(); } 
                catch { ClientGlobals.CLIENT_DEVICE.timezone = "N/A"; }

                xmlR.MoveToNextAttribute();

                // Replaces the address the user typed with the address the device reports.
                try { ClientGlobals.CLIENT_DEVICE.ipAddress = xmlR.ReadElementContentAsString(); } 
                catch { ClientGlobals.CLIENT_DEVICE.ipAddress = "N/A"; }

                xmlR.ReadToFollowing("METH");

                try { signal = xmlR.ReadElementContentAsString();        } 
                catch { signal = "N/A"; }

                xmlR.MoveToNextAttribute();

                try { signal = xmlR.ReadElementContentAsString();    } 
                catch { signal = "N/A"; }

                xmlR.MoveToNextAttribute();

                try { numAddr = xmlR.ReadElementContentAsString(); } 
                catch { numAddr = "N/A"; }

                xmlR.MoveToNextAttribute();

                try { ClientGlobals.CLIENT_DEVICE.serverConfig = xmlR.ReadElementContentAsString(); } 
                catch { ClientGlobals.CLIENT_DEVICE.serverConfig = "N/A"; }

                xmlR.MoveToNextAttribute();

                try { signal = xmlR.ReadElementContentAsString(); } 
                catch { signal = "N/A"; }

                xmlR.ReadToFollowing("KERN");

                try { ClientGlobals.CLIENT_DEVICE.kernel = xmlR.ReadElementContentAsString(); } 
                catch { ClientGlobals.CLIENT_DEVICE.kernel = "N/A"; }

                // Falls back only when the element was present but empty, since a failed read
                // gives "N/A": numAddr is used if present, otherwise table text.
                if (ClientGlobals.CLIENT_DEVICE.serverConfig == "")
                    if (numAddr != "")
                        ClientGlobals.CLIENT_DEVICE.serverConfig = numAddr;
                    else
                        ClientGlobals.CLIENT_DEVICE.serverConfig = Globals.LANGUAGE_TABLE[132];
            }

        }

        private void AllIpAddressRules(TextBox octet1, TextBox octet2, TextBox octet3, TextBox octet4)
        {
            //255 is the first thing we do because ip addresses of this format are local broadcasts.
            if (octet3.Text == "255" && octet4.Text == "255")
            {
                _networkAddressPass = false;
            }
            //0 specificity.
            if (octet3.Text == "0" && octet4.Text == "0")
            {
                _networkAddressPass = false;
            }

            if (octet1.Text == "0" && octet2.Text == "0")
            {
                _networkAddressPass = false;
            }

            if (octet1.Text == "255" && octet2.Text == "255")
            {
                _networkAddressPass = false;
            }
            //No loopback address allowed.
            if (octet1.Text == "127")
            {
                _networkAddressPass = false;
            }
            if (octet1.Text == "0" && octet2.Text == "0" && octet3.Text == "0" && octet4.Text == "0")
            {
                _networkAddressPass = false;
            }
            if (octet1.Text == "255" && octet2.Text == "255" && octet3.Text == "255" && octet4.Text == "255")
            {
                _networkAddressPass = false;
            }
            try
            {
                if (int.Parse(octet1.Text) >= 224)
                {
                    _networkAddressPass = false;
                }
            }
            catch
            {
            }
        }

        private static void RemoveZeroes(TextBox tb)
        {
            // Stops at one character, so "0" is kept and "" is left untouched.
            while (tb.Text.Length > 1 && (tb.Text[0] == '0'))
                tb.Text = tb.Text.Substring(1);
        }
        
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        /// <summary>
        ///     Highlights all text so when a user wants to type, they don't need to delete previous text first.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null) textBox.SelectAll();
        }

        /// <summary>
        ///     Highlights all text so when a user wants to type, they don't need to delete previous text first.
        /// </summary>
        private void TextBox_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null) textBox.SelectAll();
        }
        /// <summary>
        /// Sets the guard the Return key checks, so Return cannot start a second attempt while this
        /// one runs.
        /// </summary>
        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Sets the guard that the Return key uses, so Return starts no second attempt.
            _attemptingConnection = true;
            ConnectionLabel.Content = "";
            GeneralIpAddressRules();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Null address tells the opener no device was added.
            ClientGlobals.CLIENT_DEVICE.ipAddress = null;
            // Any exception from closing the socket is swallowed so Cancel always closes the
            // window.
            try
            {
                Globals.CloseTcpSocket();
            }
            catch
            {
                //No action if device list is empty.
            }
            Close();
        }
        /// <summary>
        /// _attemptingConnection is static, so the guard is shared by every AddDevice instance.
        /// </summary>
        private void IpAddr4of4_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !_attemptingConnection)
            {
                _attemptingConnection = true;
                ConnectionLabel.Content = "";

                GeneralIpAddressRules();
                }
            }
        private void SupportedHardwareButton_Click(object sender, RoutedEventArgs e)
        {
            // Opened modally with this window as owner, so AddDevice is blocked until it closes.
            new SupportedHardware { Owner = this }.ShowDialog();
        }
    }
}
