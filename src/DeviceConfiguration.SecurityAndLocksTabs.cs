/*
 * Runs the security tab's login and password-change flow, the locks tab's gateway rows, the
 * refresh-rate buttons and the tab focus flags of the device configuration window. A typed
 * password goes through Encrypt_AES128_ECB_PKCS7 and is compared with DevCfgGlobals.devicePwd. If
 * it matches the default password, the user is moved to ChangePassword, which checks the new
 * password and sends it in a CMD 03 S message built by SenderCMD03S. The Pim buttons go through
 * PimButton into WapmConfigurationWindow, which holds _idleMode true while a modal window is open.
 * DevCfgGlobals.boardType selects the username, the password rule, the channel numbers and the
 * padding of the encrypted password.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Timers;
using System.Text.RegularExpressions;
using System.Linq;



namespace CALRILIO
{
    /// <summary>
    /// Interaction logic for DeviceConfiguration.xaml
    /// </summary>
    public partial class DeviceConfiguration : Window
    {
        // Pim 16C
        #region
        private void Pim16cBbutton_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from reading the label contents or from opening the window is caught
            // and dropped here, so the click then does nothing.
            try
            {
                // The 16th B gateway gets the same arguments PimButton would build: channel 2 +
                // boardType and gateway number "16".
                WapmConfigurationWindow(Pim16cBlow.Content.ToString(),
                                        Pim16cBhigh.Content.ToString(),
                                        (2+DevCfgGlobals.boardType).ToString(),
                                        "16",
                                        _physicalAddress,
                                        _strTns);
            }
            catch
            {
            }
        }
        #endregion
        // Pim 16C

        private void NdeTab_GotFocus(object sender, RoutedEventArgs e)
        {
            // Opening this tab sets _stopClock and makes the locks tab the only focus flag set. It
            // then sends a CMD 11 Q request, whose reply fills the gateway rows. GotFocus is a
            // bubbling routed event, so focus moving into any control on the tab runs this handler
            // again and sends the request again.
            _stopClock = true;

            _generalTabFocus = false;
            _networkTabFocus = false;
            _serverTabFocus = false;
            _clockTabFocus = false;
            _ndeTabFocus = true;

            SenderCMD11Q();
        }


        private void RefreshLeftButton_Click(object sender, RoutedEventArgs e)
        {
            // int.Parse throws FormatException if the box holds anything but an integer, and the
            // exception leaves the handler before the rate is saved.
            int refresh = int.Parse(RefreshTextBox.Text);

            // The lower bound is 2: from "3" the box becomes "2", and from "2" it stays "2".
            if (refresh > 2)
                RefreshTextBox.Dispatcher.Invoke(new IntCallback(this.UpdateRefreshTextBox), refresh - 1);

            // Dispatcher.Invoke runs synchronously on the UI thread, so re-reading the box here
            // gets the value just written.
            _refreshRate = int.Parse(RefreshTextBox.Text);

            SaveRefreshRate();
        }


        private void RefreshRightButton_Click(object sender, RoutedEventArgs e)
        {
            // Same parsing rule as the left button: non-numeric text throws before anything is
            // saved.
            int refresh = int.Parse(RefreshTextBox.Text);

            // The upper bound is 10: from "9" the box becomes "10", and from "10" it stays "10".
            if (refresh < 10)
                RefreshTextBox.Dispatcher.Invoke(new IntCallback(this.UpdateRefreshTextBox), refresh + 1);

            _refreshRate = int.Parse(RefreshTextBox.Text);

            SaveRefreshRate();
        }


        private void NewPwdBox0_enable(Boolean b)
        {
            NewPasswordBox0.IsEnabled = b;
        }


        private void NewPwdBox1_enable(Boolean b)
        {
            NewPasswordBox1.IsEnabled = b;
        }


        private void NewPwdBtn_enable(Boolean b)
        {
            NewPasswordButton.IsEnabled = b;
        }


        private void UnlockBtn_enable(Boolean b)
        {
            UnlockButton.IsEnabled = b;
        }


        private void SetNewPwdTextBlock(String s)
        {
            NewPasswordTextBlock.Text = s;
        }


        /// <summary>
        /// Only the exact strings "GREEN" and "RED" change the colour; any other value leaves the
        /// current foreground as it is.
        /// </summary>
        private void SetNewPwdTextBlock_Fg(String color)
        {
            SolidColorBrush brush;
            if (color == "GREEN")
            {
                brush = new SolidColorBrush(Colors.Green);
                NewPasswordTextBlock.Foreground = brush;
            }
            else if (color == "RED")
            {
                brush = new SolidColorBrush(Colors.Red);
                NewPasswordTextBlock.Foreground = brush;
            }
        }


        /// <summary>
        /// Uses the same text and colour pairs as the unlock path: "GREEN" shows entry 170 and
        /// "RED" shows entry 169. Any other string changes nothing.
        /// </summary>
        private void SetDevStatusLabel(String color)
        {
            SolidColorBrush brush;
            if (color == "GREEN")
            {
                DeviceStatusLabel.Content = Globals.LANGUAGE_TABLE[170];
                brush = new SolidColorBrush(Colors.Green);
                DeviceStatusLabel.Foreground = brush;
            }
            else if (color == "RED")
            {
                DeviceStatusLabel.Content = Globals.LANGUAGE_TABLE[169];
                brush = new SolidColorBrush(Colors.Red);
                DeviceStatusLabel.Foreground = brush;
            }
        }


        private void UnlockDeviceAttempt()
        {
            string username;
            SolidColorBrush brush;
            // The typed password is encrypted before the comparison, so DevCfgGlobals.devicePwd
            // and deviceDefaultPwd must hold values in the same encrypted text form.
            string pwd = Encrypt_AES128_ECB_PKCS7(PasswordPwdBox.Password);
            

            // Board type 1 expects "SMSAdmin" and every other board type expects "root". The
            // comparison is case-sensitive.
            if (DevCfgGlobals.boardType != 1)
            {
                username = "root";
            }
            else
            {
                username = "SMSAdmin";
            }

            if (UsernameTextBox.Text == username)
            {
                // The default-password case is checked first. Without that order, a device still
                // on its default password would take the plain unlock branch below. In this branch
                // the device is not unlocked; only the new-password section is opened.
                if ((pwd == DevCfgGlobals.devicePwd) && (pwd == DevCfgGlobals.deviceDefaultPwd))
                {
                    brush = new SolidColorBrush(Colors.Red);
                    LoginTextBlock.Foreground = brush;
                    // Message 171 is split at '.' and its first two pieces are shown on two lines.
                    // The text must contain at least one '.', or mt[1] throws
                    // IndexOutOfRangeException.
                    string[] mt = Globals.LANGUAGE_TABLE[171].Split('.');
                    LoginTextBlock.Text = mt[0] + "\n" + mt[1];
                    EnableLoginSection(false);
                    EnableNewPasswordSection(true);
                }
                else if (DevCfgGlobals.devicePwd == (pwd))
                {
                    brush = new SolidColorBrush(Colors.Green);
                    LoginTextBlock.Foreground = brush;
                    LoginTextBlock.Text = Globals.LANGUAGE_TABLE[172];

                    brush = new SolidColorBrush(Colors.Green);
                    DeviceStatusLabel.Foreground = brush;
                    DeviceStatusLabel.Content = Globals.LANGUAGE_TABLE[170];

                    // Only this branch calls DeviceLockHandler(true). The new-password section is
                    // still enabled so the user can change the password afterwards.
                    DeviceLockHandler(true);

                    EnableLoginSection(false);
                    EnableNewPasswordSection(true);
                }
                else
                {
                    brush = new SolidColorBrush(Colors.Red);
                    LoginTextBlock.Foreground = brush;
                    LoginTextBlock.Text = Globals.LANGUAGE_TABLE[173];
                }
            }
            else
            {
                // A wrong username shows the same message (173) as a wrong password.
                brush = new SolidColorBrush(Colors.Red);
                LoginTextBlock.Foreground = brush;
                LoginTextBlock.Text = Globals.LANGUAGE_TABLE[173];
            }
        }
        

        private void SenderCMD03S(string new_pwd)
        {
            String raw_str = new_pwd;
            // One encrypted form of the new password is padded with '0' up to 256 characters. If
            // the encrypted text is already 256 characters or longer, the loop does not run and
            // nothing is cut off.
            String enc_str = Encrypt_AES128_ECB_PKCS7(new_pwd);

            StringBuilder pwd_sb = new StringBuilder(enc_str, 256);
            for (int i = 0; i < 256 - enc_str.Length; i++)
                pwd_sb.Append('0');

            // The length sent in ENC-LEN is zero-padded to two digits before it is encrypted. A
            // 9-character password gives "09", and a 12-character one gives "12". ChangePassword
            // caps passwords at 32, so the length never needs a third digit.
            string fmt_pwd = FormatPasswordString(new_pwd);
            String num_str;
            if (fmt_pwd.Length < 10)
            {
                StringBuilder len_sb = new StringBuilder("0", 2);
                len_sb.Append(fmt_pwd.Length.ToString());
                num_str = len_sb.ToString();
            }
            else
            {
                num_str = fmt_pwd.Length.ToString();
            }

            // The two-digit length is encrypted and then padded with '0' to 256 characters, in the
            // same way as the password.
            num_str = Encrypt_AES128_ECB_PKCS7(num_str);
            StringBuilder num_sb = new StringBuilder(num_str, 256);
            for (int i = 0; i < 256 - num_str.Length; i++)
                num_sb.Append('0');

            string encpwd = pwd_sb.ToString();
            // Board type 1 gets the encrypted password without the '0' padding. The length field
            // is padded for every board type.
            if (DevCfgGlobals.boardType == 1)
                encpwd = enc_str;

            // The multicast message addresses the device by _physicalAddress and uses the window's
            // current transaction number _strTns.
            String tmsg = "<?xml version=\"1.0\"?>" +
                          "<MCAST-MSG>" +
                              "<HEADER>" +
                                  "<MSGTYPE>" +
                                      "<CMD>03</CMD>" +
                                      "<FLAG>S</FLAG>" +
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
                                  "<RAW-PWD>" +
                                    raw_str +
                                  "</RAW-PWD>" +
                                  "<ENC-PWD>" +
                                    encpwd +
                                  "</ENC-PWD>" +
                                  "<ENC-LEN>" +
                                    num_sb.ToString() +
                                  "</ENC-LEN>" +
                              "</DATA>" +
                          "</MCAST-MSG>";


            // In client-socket mode the message is rebuilt with a fixed destination PHY and a
            // fixed TNS of 00000001 in place of the window's address and counter. The payload
            // stays the same.
            if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                tmsg = "<?xml version=\"1.0\"?>" +
                          "<MCAST-MSG>" +
                              "<HEADER>" +
                                  "<MSGTYPE>" +
                                      "<CMD>03</CMD>" +
                                      "<FLAG>S</FLAG>" +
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
                                  "<RAW-PWD>" +
                                    new_pwd +
                                  "</RAW-PWD>" +
                                  "<ENC-PWD>" +
                                    encpwd +
                                  "</ENC-PWD>" +
                                  "<ENC-LEN>" +
                                    num_sb.ToString() +
                                  "</ENC-LEN>" +
                              "</DATA>" +
                          "</MCAST-MSG>";
            }

            // A COMM_TYPE other than "MULTICAST" or "CLIENTSOCKET" builds the message but sends
            // nothing.
            if (Globals.COMM_TYPE == "MULTICAST")
            {
                Globals.SendMessage(tmsg);
            }
            else if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                try
                {
                    DevCfgGlobals.SendMessage(tmsg);
                    // The calling thread is held for 200 ms after the socket send. An exception
                    // from the send or the sleep is dropped.
                    Thread.Sleep(200);
                }
                catch
                {
                }
            }

            // The transaction counter moves on after every call, whichever branch ran, so the next
            // message gets a new TNS.
            _intTns++;
            _strTns = Globals.UpdateTns(_intTns);
        }


        private void ChangePassword()
        {
            // Both patterns need at least one lowercase letter, one uppercase letter, one digit
            // and one symbol, and 8 to 32 characters from the allowed set. They differ only in
            // '@'. "Passw0rd!" passes both, but "Passw0rd@" passes only pattern1, because pattern0
            // has no '@' in its allowed characters.
            Regex pattern0 = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.*[!#$%^*()_+{}|;':,./?])[a-zA-Z0-9!#$%^*()_+{}|;':,./?]{8,32}$");
            Regex pattern1 = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.*[!@#$%^*()_+{}|;':,./?])[a-zA-Z0-9!@#$%^*()_+{}|;':,./?]{8,32}$");

            bool strongPassword = false;

            // Board type 1 uses the rule that allows '@'; every other board type uses the rule
            // without it.
            if (DevCfgGlobals.boardType == 1)
            {
                strongPassword = pattern1.IsMatch(NewPasswordBox0.Password);
            }
            else
            {
                strongPassword = pattern0.IsMatch(NewPasswordBox0.Password);
            }

            if (strongPassword)
            {
                if (NewPasswordBox0.Password == NewPasswordBox1.Password)
                {
                    // The change is sent at most once: the flag is cleared before sending. While
                    // the flag is false, matching passwords do nothing and show no message.
                    if (_allowPasswordChange)
                    {
                        _allowPasswordChange = false;

                        NewPasswordBox1.IsEnabled = false;
                        NewPasswordBox0.IsEnabled = false;
                        NewPasswordButton.IsEnabled = false;

                        // The boxes and the button are disabled before sending, so a repeated
                        // Return or click cannot start a second change while this one is being
                        // sent.
                        EnableNewPasswordSection(false);

                        NewPasswordTextBlock.Foreground = new SolidColorBrush(Colors.Black);
                        NewPasswordTextBlock.Text = Globals.LANGUAGE_TABLE[176];

                        // The plain password from the first box goes to SenderCMD03S, which does
                        // its own encryption and padding.
                        SenderCMD03S(NewPasswordBox0.Password);
                    }
                }
                else
                {
                    // The strength check comes first, so a weak password shows message 178 even
                    // when the two boxes differ.
                    NewPasswordTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                    NewPasswordTextBlock.Text = Globals.LANGUAGE_TABLE[177];
                }
            }
            else
            {
                NewPasswordTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                NewPasswordTextBlock.Text = Globals.LANGUAGE_TABLE[178];
            }
        }


        private void UpdateButton(Button btn, Image img)
        {
            // The file is found by the Image element's name: an image named UnlockButton_logo
            // loads "UnlockButton_logo.png" from the Images\DeviceConfiguration folder.
            // INSTALL_PATH is joined directly, so it must end with a separator and be an absolute
            // path for the Uri constructor.
            string logo_name = img.Name + ".png";
            BitmapImage bm = new BitmapImage();
            bm.BeginInit();
            bm.UriSource = new Uri(Globals.INSTALL_PATH + "Images\\DeviceConfiguration\\" + logo_name);
            // UriSource is set between BeginInit and EndInit, and the bitmap is loaded when
            // EndInit runs.
            img.Source = bm;
            bm.EndInit();

        }


        private void LoadLogos()
        {
            UpdateButton(UnlockButton, UnlockButton_logo);
            UpdateButton(NewPasswordButton, NewPasswordButton_logo);

        }


        // ################################################################
        // ################################################################


        private void UnlockButton_Click(object sender, RoutedEventArgs e)
        {
            UnlockDeviceAttempt();
        }

        private void PasswordPwdBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return in the password box acts like the Unlock button.
            if (e.Key == Key.Return)
                UnlockDeviceAttempt();
        }


        private void NewPasswordBox0_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ChangePassword();
        }


        private void NewPasswordBox0_KeyUp(object sender, KeyEventArgs e)
        {
            // Return submits, just as in the KeyDown handler. Releasing any other key updates the
            // hint line.
            if (e.Key == Key.Return)
            {
                ChangePassword();
            }
            else
            {
                // Message 49 appears once either box reaches 32 characters, which is the longest
                // the strength rule accepts. Below that, releasing a key clears the line,
                // including any earlier error message.
                if ((NewPasswordBox0.Password.Length == 32) || (NewPasswordBox1.Password.Length == 32))
                {
                    NewPasswordTextBlock.Foreground = new SolidColorBrush(Colors.Black);
                    NewPasswordTextBlock.Text = Globals.LANGUAGE_TABLE[49];
                }
                else
                {
                    NewPasswordTextBlock.Text = "";
                }
            }
        }


        private void NewPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            ChangePassword();
        }


        private void PasswordPwdBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UnlockDeviceAttempt();
            }
            else
            {
                // The login box follows the same rule: message 49 at 32 characters. Releasing any
                // other key clears the login message, including an earlier failure message.
                if (PasswordPwdBox.Password.Length == 32)
                {
                    LoginTextBlock.Foreground = new SolidColorBrush(Colors.Black);
                    LoginTextBlock.Text = Globals.LANGUAGE_TABLE[49];
                }
                else
                {
                    LoginTextBlock.Text = "";
                }
            }
        }

        // ################################################################
        // ################################################################

        /// <summary>
        /// Opens the lock modules of one gateway, as Pim16cBbutton_Click: A buttons are on channel
        /// 1 + boardType, B buttons on channel 2 + boardType.
        /// </summary>
        private void PimButton(Label low, Label high, int channel, string pim)
        {
            try
            {
                // The label texts, the channel as a decimal string, the gateway number and the
                // current address and TNS are passed to the modal window. For example, channel 2
                // on board type 1 becomes "3".
                WapmConfigurationWindow(low.Content.ToString(),
                                        high.Content.ToString(),
                                        (channel + DevCfgGlobals.boardType).ToString(),
                                        pim,
                                        _physicalAddress,
                                        _strTns);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each A-row handler passes channel 1 and each B-row handler passes channel 2, each with
        /// its own gateway number. The 16th B gateway has its own handler at the top of this class,
        /// which passes the same values.
        /// </summary>
        private void Pim01cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim01cAlow, Pim01cAhigh, 1, "1"); }
        private void Pim02cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim02cAlow, Pim02cAhigh, 1, "2"); }
        private void Pim03cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim03cAlow, Pim03cAhigh, 1, "3"); }
        private void Pim04cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim04cAlow, Pim04cAhigh, 1, "4"); }
        private void Pim05cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim05cAlow, Pim05cAhigh, 1, "5"); }
        private void Pim06cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim06cAlow, Pim06cAhigh, 1, "6"); }
        private void Pim07cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim07cAlow, Pim07cAhigh, 1, "7"); }
        private void Pim08cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim08cAlow, Pim08cAhigh, 1, "8"); }
        private void Pim09cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim09cAlow, Pim09cAhigh, 1, "9"); }
        private void Pim10cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim10cAlow, Pim10cAhigh, 1, "10"); }
        private void Pim11cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim11cAlow, Pim11cAhigh, 1, "11"); }
        private void Pim12cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim12cAlow, Pim12cAhigh, 1, "12"); }
        private void Pim13cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim13cAlow, Pim13cAhigh, 1, "13"); }
        private void Pim14cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim14cAlow, Pim14cAhigh, 1, "14"); }
        private void Pim15cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim15cAlow, Pim15cAhigh, 1, "15"); }
        private void Pim16cAbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim16cAlow, Pim16cAhigh, 1, "16"); }
        private void Pim01cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim01cBlow, Pim01cBhigh, 2, "1"); }
        private void Pim02cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim02cBlow, Pim02cBhigh, 2, "2"); }
        private void Pim03cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim03cBlow, Pim03cBhigh, 2, "3"); }
        private void Pim04cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim04cBlow, Pim04cBhigh, 2, "4"); }
        private void Pim05cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim05cBlow, Pim05cBhigh, 2, "5"); }
        private void Pim06cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim06cBlow, Pim06cBhigh, 2, "6"); }
        private void Pim07cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim07cBlow, Pim07cBhigh, 2, "7"); }
        private void Pim08cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim08cBlow, Pim08cBhigh, 2, "8"); }
        private void Pim09cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim09cBlow, Pim09cBhigh, 2, "9"); }
        private void Pim10cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim10cBlow, Pim10cBhigh, 2, "10"); }
        private void Pim11cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim11cBlow, Pim11cBhigh, 2, "11"); }
        private void Pim12cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim12cBlow, Pim12cBhigh, 2, "12"); }
        private void Pim13cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim13cBlow, Pim13cBhigh, 2, "13"); }
        private void Pim14cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim14cBlow, Pim14cBhigh, 2, "14"); }
        private void Pim15cBbutton_Click(object sender, RoutedEventArgs e) { PimButton(Pim15cBlow, Pim15cBhigh, 2, "15"); }

        /// <summary>
        /// This window's packet processor is paused while the modal window takes the replies.
        /// </summary>
        private void WapmConfigurationWindow(string low, string high, string channel, string pim, string phyAddr, string tns)
        {
            // _idleMode stays true for as long as ShowDialog blocks, and it is reset only after
            // the modal window closes.
            _idleMode = true;
            WapmConfiguration wndw = new WapmConfiguration(low, high, channel, pim, phyAddr, tns, DevCfgGlobals.boardType);
            // Setting Owner keeps the modal window in front of this window and tied to it.
            wndw.Owner = this;
            wndw.ShowDialog();
            _idleMode = false;
        }

        /// <summary>
        /// Shows one gateway's row from CMD_11_R: its number (DevCfgGlobals.pimNum), comm state
        /// ("1" turns the box green; ResetAllFields greys it), low and high, and its button.
        /// </summary>
        private void UpdateNdeLabels(Label num, bool numEnabled, TextBox comm, Label low, string lowText, Label high, string highText, Button bt, string commState)
        {
            // Every row shows the same value, DevCfgGlobals.pimNum, so the caller must set it
            // before each call.
            num.Content = DevCfgGlobals.pimNum;
            num.IsEnabled = numEnabled;
            // Only "1" changes the comm box. Any other state leaves the background as it was, so
            // the box must be reset first to avoid keeping an old green.
            if (commState == "1") comm.Background = new SolidColorBrush(Colors.Green);
            low.Content = lowText;
            high.Content = highText;
            // The row's button is enabled whatever the comm state is.
            bt.IsEnabled = true;
        }

        /// <summary>
        /// Every gateway row back to empty before a new 11 R fills it; the channel captions stay.
        /// </summary>
        private void ClearNdeLocksTab()
        {
            ResetAllFields();
            // Only direct StackPanel children of Engage_StackPanel are visited.
            foreach (StackPanel row in Engage_StackPanel.Children.OfType<StackPanel>())
            {
                // Rows with no Button are skipped. This keeps the channel caption rows.
                if (!row.Children.OfType<Button>().Any()) continue;
                foreach (Label lb in row.Children.OfType<Label>()) lb.Content = "";
                foreach (Button bt in row.Children.OfType<Button>()) bt.IsEnabled = false;
            }
        }

        private void SetLabel(Label lb, string str) { lb.Content = str; }

        /// <summary>
        /// Channels 1 and 2 on board 0, 2 and 3 on board 1. Called on the packet thread.
        /// </summary>
        private void SetChannelLabels()
        {
            // Each call blocks until the UI thread has set the label. The number is the channel
            // offset plus boardType, so board type 1 shows 2 and 3.
            Dispatcher.Invoke(new LabelStringCallback(SetLabel), NdeLabelChannelA, Globals.LANGUAGE_TABLE[133] + " " + (1 + DevCfgGlobals.boardType));
            Dispatcher.Invoke(new LabelStringCallback(SetLabel), NdeLabelChannelB, Globals.LANGUAGE_TABLE[133] + " " + (2 + DevCfgGlobals.boardType));
        }

        private void UpdateRefreshTextBox(int i)
        {
            RefreshTextBox.Text = i.ToString();
        }

        private void GeneralTab_GotFocus(object sender, RoutedEventArgs e)
        {
            // The general and network tabs also stop the clock and set their own flag while
            // clearing the other four. Unlike the locks tab, they send no request.
            _stopClock = true;
            _generalTabFocus = true;
            _networkTabFocus = false;
            _serverTabFocus = false;
            _clockTabFocus = false;
            _ndeTabFocus = false;
        }

        private void NetworkTab_GotFocus(object sender, RoutedEventArgs e)
        {
            _stopClock = true;
            _generalTabFocus = false;
            _networkTabFocus = true;
            _serverTabFocus = false;
            _clockTabFocus = false;
            _ndeTabFocus = false;
        }

        /// <summary>
        /// The password in the cipher and text form of Globals.EncryptionHandler.
        /// </summary>
        private string Encrypt_AES128_ECB_PKCS7(string str)
        {
            // Each byte returned by Globals.EncryptionHandler becomes one ASCII character. The
            // result is compared with the stored device password and placed inside the XML
            // messages.
            return Encoding.ASCII.GetString(Globals.EncryptionHandler(str));
        }

        /// <summary>
        /// The password as the device stores it; ENC-LEN is its length.
        /// </summary>
        private string FormatPasswordString(string pwd)
        {
            // The password is returned unchanged, so ENC-LEN carries the length of the plain
            // password. "Passw0rd!" gives 9, which is sent as "09".
            return pwd;
        }
    }
}
