/*
 * Drives the server settings tab of the device configuration window, where the server is given
 * either as four dotted address boxes plus a port (Method1) or as a name box plus a port
 * (Method2). The two radio-button handlers enable one set of controls and disable the other, and
 * the Method1 address can also be filled from a modal address list. Edit handlers share the
 * _initialServer, _serverChange and _serverTabAccessed flags: every edit enables the OK button,
 * but only edits made while _initialServer is false mark the tab as changed. The same part also
 * builds and recolours a list of COM text boxes, saves and loads a refresh rate in an ini file,
 * and stamps the refresh status box with the current time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;

namespace CALRILIO
{
    public partial class DeviceConfiguration
    {
        /// <summary>
        /// Colours the box red on white and clears _serverPass when the text is empty or holds any
        /// character outside '0'..'9'. For example, "3001" passes, "30a1" fails at index 2, and
        /// "-1" fails at index 0. There is no range check, so "99999" passes. The all-digit branch
        /// only restores white and black and leaves _serverPass as it was.
        /// </summary>
        private void CheckPortComboBox(System.Windows.Controls.TextBox tb)
        {
            SolidColorBrush sabg = new SolidColorBrush(Colors.White);
            SolidColorBrush safg = new SolidColorBrush(Colors.Black);
            SolidColorBrush sebg = new SolidColorBrush(Colors.Red);
            SolidColorBrush sefg = new SolidColorBrush(Colors.White);

            if (tb.Text.Length == 0)
            {
                tb.Background = sebg;
                tb.Foreground = sefg;
                _serverPass = false;
            }
            else
            {
                for (int i = 0; i < tb.Text.Length; i++)
                {
                    if (tb.Text[i] < '0' || tb.Text[i] > '9')
                    {
                        tb.Background = sebg;
                        tb.Foreground = sefg;
                        _serverPass = false;
                        return;
                    }
                }

                tb.Background = sabg;
                tb.Foreground = safg;
            }
        }


        private void EnableMethod1RadioButton()
        {
            Method1RadioButton.IsChecked = true;
        }

        /// <summary>
        /// The four SetMeth1IpAddrNof4 helpers each copy one dot-separated part into its box. If
        /// the string has too few parts, the out-of-range index is caught and that box keeps its
        /// old text.
        /// </summary>
        private void SetMeth1IpAddr1of4(string str)
        {
            try
            {
                char[] separator = new char[] { '.' };
                string[] substrings = str.Split(separator);

                Method1IpAddr1of4.Text = substrings[0];
            }
            catch { /* ignore */}
        }

        private void SetMeth1IpAddr2of4(string str)
        {
            try
            {
                char[] separator = new char[] { '.' };
                string[] substrings = str.Split(separator);

                Method1IpAddr2of4.Text = substrings[1];
            }
            catch { /* ignore */}
        }

        private void SetMeth1IpAddr3of4(string str)
        {
            try
            {
                char[] separator = new char[] { '.' };
                string[] substrings = str.Split(separator);

                Method1IpAddr3of4.Text = substrings[2];
            }
            catch { /* ignore */}
        }

        private void SetMeth1IpAddr4of4(string str)
        {
            try
            {
                char[] separator = new char[] { '.' };
                string[] substrings = str.Split(separator);

                Method1IpAddr4of4.Text = substrings[3];
            }
            catch { /* ignore */}
        }

        private void SetMethod1Ipaddr(string ipaddr)
        {
            try
            {
                char[] separator = new char[] { '.' };
                string[] substrings = ipaddr.Split(separator);

                Method1IpAddr1of4.Text = substrings[0];
                Method1IpAddr2of4.Text = substrings[1];
                Method1IpAddr3of4.Text = substrings[2];
                Method1IpAddr4of4.Text = substrings[3];
            }
            catch
            {
                Method1IpAddr1of4.Text = "";
                Method1IpAddr2of4.Text = "";
                Method1IpAddr3of4.Text = "";
                Method1IpAddr4of4.Text = "";
            }
        }

        private void SetMethod1Port()
        {
            Meth1PortTextBox.Text = DevCfgGlobals.svrPort;
        }

        private void SetMethod2Port()
        {
            Meth2PortTextBox.Text = DevCfgGlobals.svrPort;
        }


        /// <summary>
        /// Also sets the radio button itself, so calling this with false from the Method2 handler
        /// unchecks Method1. Each IP box, divider, port box and the PC-address checkbox follow the
        /// flag, and the border and dividers switch between the enabled and disabled dot brushes.
        /// </summary>
        private void Method1Items_areEnabled(bool mybool)
        {
            Method1RadioButton.IsChecked = mybool;

            Method1IpAddr1of4.IsEnabled = mybool;
            Method1IpAddr2of4.IsEnabled = mybool;
            Method1IpAddr3of4.IsEnabled = mybool;
            Method1IpAddr4of4.IsEnabled = mybool;

            Method1IpDivider1of3.IsEnabled = mybool;
            Method1IpDivider2of3.IsEnabled = mybool;
            Method1IpDivider3of3.IsEnabled = mybool;

            Meth1PortTextBox.IsEnabled = mybool;

            Method1PcIpaddrCheckBox.IsEnabled = mybool;

            if (mybool)
            {
                Method1IpAddrBorder.Background = 
                DevCfgGlobals.ipAddrDotEnabledBrush;
                Method1IpDivider1of3.Background =
                DevCfgGlobals.ipAddrDotEnabledBrush;
                Method1IpDivider2of3.Background =
                DevCfgGlobals.ipAddrDotEnabledBrush;
                Method1IpDivider3of3.Background =
                DevCfgGlobals.ipAddrDotEnabledBrush;


                Meth1PortTextBox.Foreground = DevCfgGlobals.blackBrush;
            }
            else if (!mybool)
            {
                Method1IpAddrBorder.Background = 
                DevCfgGlobals.ipAddrDotDisabledBrush;
                Method1IpDivider1of3.Background =
                DevCfgGlobals.ipAddrDotDisabledBrush;
                Method1IpDivider2of3.Background =
                DevCfgGlobals.ipAddrDotDisabledBrush;
                Method1IpDivider3of3.Background =
                DevCfgGlobals.ipAddrDotDisabledBrush;

                Meth1PortTextBox.Foreground = DevCfgGlobals.greyBrush;
            }
        }

        private void EnableMethod2RadioButton()
        {
            Method2RadioButton.IsChecked = true;
        }

        private void SetMeth2FqdnTextBox(string str)
        {
            Method2FqdnTextBox.Text = str;
        }

        /// <summary>
        /// Only sets the radio state and the enabled flags. Unlike Method1, it changes no colours.
        /// </summary>
        private void Method2Items_areEnabled(bool mybool)
        {
            Method2RadioButton.IsChecked = mybool;
            Method2FqdnTextBox.IsEnabled = mybool;
            Meth2PortTextBox.IsEnabled = mybool;
        }

       
      

        /// <summary>
        /// GotFocus is a bubbling routed event, so this runs whenever any control inside the tab
        /// gains focus. The _serverTabAccessed guard keeps the first-visit block to a single run.
        /// </summary>
        private void ServerTab_GotFocus(object sender, RoutedEventArgs e)
        {
            _stopClock = true;

            // Dispatcher.Invoke is synchronous, so GetOkButtonState has finished before
            // _wasOkButtonEnabled is read below.
            DevCfgOkButton.Dispatcher.Invoke(new VoidCallback(GetOkButtonState));

            if (!_serverTabAccessed)
            {
                _serverTabAccessed = true;
                // On the first visit, edits made before the tab was shown stop counting as
                // changes. The OK button is turned off unless it was already enabled.
                _serverChange = false;

                if (!_wasOkButtonEnabled)
                    DevCfgOkButton.Dispatcher.Invoke(new StringCallback(EnableOkButton), "OFF");
            }

            _generalTabFocus = false;
            _networkTabFocus = false;
            _serverTabFocus  = true;
            _clockTabFocus   = false;
            _ndeTabFocus     = false;
        }

        

        /// <summary>
        /// The order matters. Checking the radio enables the Method1 controls. If the PC checkbox
        /// was checked, unchecking it fires its Unchecked handler, which loads svrIpaddr and
        /// svrPort. The defaults set on the next two lines then overwrite those values.
        /// </summary>
        private void ServerDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            Method1RadioButton.IsChecked = true;
            Method1PcIpaddrCheckBox.IsChecked = false;
            SetMethod1Ipaddr(Globals.DEFAULTSERVERIP);
            Meth1PortTextBox.Text = "3001";
        }

        private void Method1RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            Method2Items_areEnabled(false);
            Method1Items_areEnabled(true);
        }

        /// <summary>
        /// The SelectAll handlers for the octet boxes and the name box let a typed value replace
        /// the whole field. The IsMouseCapturedChanged versions run again after a mouse click,
        /// which would otherwise place a caret.
        /// </summary>
        private void Method1IpAddr1of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Method1IpAddr1of4.SelectAll();
        }

        /// <summary>
        /// The four octet handlers are identical. Every edit enables OK, but while _initialServer
        /// is true the edit is not recorded in _serverChange.
        /// </summary>
        private void Method1IpAddr1of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_initialServer)
                _serverChange = true;

            DevCfgOkButton.IsEnabled = true;
        }

        private void Method1IpAddr2of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Method1IpAddr2of4.SelectAll();
        }

        private void Method1IpAddr2of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_initialServer)
                _serverChange = true;

            DevCfgOkButton.IsEnabled = true;
        }

        private void Method1IpAddr3of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Method1IpAddr3of4.SelectAll();
        }

        private void Method1IpAddr3of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_initialServer)
                _serverChange = true;

            DevCfgOkButton.IsEnabled = true;
        }

        private void Method1IpAddr4of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Method1IpAddr4of4.SelectAll();
        }

        private void Method1IpAddr4of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_initialServer)
                _serverChange = true;

            DevCfgOkButton.IsEnabled = true;
        }

        /// <summary>
        /// Validates the port on each keystroke. If the port changes before the tab has ever been
        /// focused, this undoes the change flag, marks the tab as accessed and turns OK back off.
        /// </summary>
        private void Meth1PortTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_initialServer)
                _serverChange = true;

            CheckPortComboBox(Meth1PortTextBox);
            DevCfgOkButton.IsEnabled = true;

            if (!_serverTabAccessed)
            {
                _serverChange = false;
                _serverTabAccessed = true;
                DevCfgOkButton.Dispatcher.Invoke(new StringCallback(EnableOkButton), "OFF");
            }
        }

        /// <summary>
        /// The flag is reset before ShowDialog, so a true value from an earlier pick cannot be
        /// mistaken for a selection now. ShowDialog blocks until the list closes.
        /// </summary>
        private void Method1PcIpaddrCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!_initialServer)
                _serverChange = true;

            IpAddressList addrList = new IpAddressList();
            DevCfgGlobals.ipAddressListSelected = false;
            addrList.Owner = this;
            addrList.ShowDialog();

            if (DevCfgGlobals.ipAddressListSelected)
            {
                DevCfgOkButton.IsEnabled = true;
                SetMethod1Ipaddr(DevCfgGlobals.selectedIpAddress);
            }
            else
            {
                // Unchecking here fires Method1PcIpaddrCheckBox_Unchecked, so cancelling the list
                // restores svrIpaddr and svrPort and enables OK.
                Method1PcIpaddrCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Restores the stored server address and port, whether the user unchecked the box or the
        /// Checked handler did so after a cancelled pick.
        /// </summary>
        private void Method1PcIpaddrCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!_initialServer)
                _serverChange = true;

            SetMethod1Ipaddr(DevCfgGlobals.svrIpaddr);
            Meth1PortTextBox.Text = DevCfgGlobals.svrPort;
            DevCfgOkButton.IsEnabled = true;
        }

        private void Method2FqdnTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_initialServer)
                _serverChange = true;

            DevCfgOkButton.IsEnabled = true;
        }

        private void Meth2PortTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_initialServer)
                _serverChange = true;

            CheckPortComboBox(Meth2PortTextBox);
            DevCfgOkButton.IsEnabled = true;
        }

        private void Method2FqdnTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Method2FqdnTextBox.SelectAll();
        }

        /// <summary>
        /// Method1Items_areEnabled(false) already applies ipAddrDotDisabledBrush to the dividers. These
        /// lines set the same brush again after Method2 is enabled.
        /// </summary>
        private void Method2RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            Method1Items_areEnabled(false);
            Method2Items_areEnabled(true);
            Method1IpDivider1of3.Background =
                DevCfgGlobals.ipAddrDotDisabledBrush;
            Method1IpDivider2of3.Background =
                DevCfgGlobals.ipAddrDotDisabledBrush;
            Method1IpDivider3of3.Background =
                DevCfgGlobals.ipAddrDotDisabledBrush;
        }

        private void Method1IpAddr1of4_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Method1IpAddr1of4.SelectAll();
        }

        private void Method1IpAddr2of4_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Method1IpAddr2of4.SelectAll();
        }

        private void Method1IpAddr3of4_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Method1IpAddr3of4.SelectAll();
        }

        private void Method1IpAddr4of4_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Method1IpAddr4of4.SelectAll();
        }

        /// <summary>
        /// Pim01cAcomm is added at both index 0 and index 1. On an empty list this puts the A boxes
        /// at indices 1–16 and the B boxes at 17–32, which is the layout ResetAllFields indexes
        /// into.
        /// </summary>
        private void FillLists()
        {
            COM_TEXTBOX_LIST.Add(Pim01cAcomm);

            COM_TEXTBOX_LIST.Add(Pim01cAcomm);
            COM_TEXTBOX_LIST.Add(Pim02cAcomm);
            COM_TEXTBOX_LIST.Add(Pim03cAcomm);
            COM_TEXTBOX_LIST.Add(Pim04cAcomm);
            COM_TEXTBOX_LIST.Add(Pim05cAcomm);
            COM_TEXTBOX_LIST.Add(Pim06cAcomm);
            COM_TEXTBOX_LIST.Add(Pim07cAcomm);
            COM_TEXTBOX_LIST.Add(Pim08cAcomm);
            COM_TEXTBOX_LIST.Add(Pim09cAcomm);
            COM_TEXTBOX_LIST.Add(Pim10cAcomm);
            COM_TEXTBOX_LIST.Add(Pim11cAcomm);
            COM_TEXTBOX_LIST.Add(Pim12cAcomm);
            COM_TEXTBOX_LIST.Add(Pim13cAcomm);
            COM_TEXTBOX_LIST.Add(Pim14cAcomm);
            COM_TEXTBOX_LIST.Add(Pim15cAcomm);
            COM_TEXTBOX_LIST.Add(Pim16cAcomm);

            COM_TEXTBOX_LIST.Add(Pim01cBcomm);
            COM_TEXTBOX_LIST.Add(Pim02cBcomm);
            COM_TEXTBOX_LIST.Add(Pim03cBcomm);
            COM_TEXTBOX_LIST.Add(Pim04cBcomm);
            COM_TEXTBOX_LIST.Add(Pim05cBcomm);
            COM_TEXTBOX_LIST.Add(Pim06cBcomm);
            COM_TEXTBOX_LIST.Add(Pim07cBcomm);
            COM_TEXTBOX_LIST.Add(Pim08cBcomm);
            COM_TEXTBOX_LIST.Add(Pim09cBcomm);
            COM_TEXTBOX_LIST.Add(Pim10cBcomm);
            COM_TEXTBOX_LIST.Add(Pim11cBcomm);
            COM_TEXTBOX_LIST.Add(Pim12cBcomm);
            COM_TEXTBOX_LIST.Add(Pim13cBcomm);
            COM_TEXTBOX_LIST.Add(Pim14cBcomm);
            COM_TEXTBOX_LIST.Add(Pim15cBcomm);
            COM_TEXTBOX_LIST.Add(Pim16cBcomm);
        }

        private void ResetAllFields()
        {
            // Touches indices 1 through 32. With the layout FillLists builds on an empty list,
            // this reaches each of the 32 distinct boxes once. The list must hold at least 33
            // entries or the indexer throws.
            for (int i = 1; i < 33; i++)
            {
                COM_TEXTBOX_LIST[i].Background =
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#F0F0F0");
            }
        }

        private void UpdateRefreshStatusTextBox()
        {
            // For example, at 14:05:09 the time part reads "2:05:09" followed by the current
            // culture's PM designator.
            RefreshStatusTextBox.Text = Globals.LANGUAGE_TABLE[146] + " " + string.Format("{0:h:mm:ss tt}", DateTime.Now);
        }

        private void SaveRefreshRate()
        {
            try
            {
                // INSTALL_PATH is joined by plain concatenation, so it must end in a path
                // separator. This constructor overwrites any existing file.
                StreamWriter writer = new StreamWriter(
                    Globals.INSTALL_PATH + 
                    "Initializations\\NdeRefreshRate.ini");

                // The box text is written as it stands, with no check that it is a number. Any I/O
                // failure is swallowed, leaving the old file or none.
                writer.WriteLine(RefreshTextBox.Text);

                writer.Close();
            }
            catch { /* ignore */} 
        }

        private void LoadRefreshRate()
        {
            // Fallback value used when the file cannot be read.
            string line = "5";

            try
            {
                StreamReader reader = new StreamReader(
                    Globals.INSTALL_PATH + 
                    "Initializations\\NdeRefreshRate.ini");

                // ReadLine returns null for an empty file. int.Parse(null) then throws and lands
                // in the catch, which resets both the box and the rate to 5.
                line = reader.ReadLine();

                reader.Close();

                RefreshTextBox.Text = line;
                // If the text is not a whole number, or out of int range, the catch block falls
                // back to a rate of 5.
                _refreshRate = int.Parse(line);
            }
            catch 
            { 
                // A missing file throws from the StreamReader constructor, so RefreshTextBox is
                // never assigned the file text before this default is applied.
                RefreshTextBox.Text = "5";
                _refreshRate = 5;
            }
        }

    }
}
