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
            try
            {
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
            int refresh = int.Parse(RefreshTextBox.Text);

            if (refresh > 2)
                RefreshTextBox.Dispatcher.Invoke(new IntCallback(this.UpdateRefreshTextBox), new object[] { refresh - 1 });

            _refreshRate = int.Parse(RefreshTextBox.Text);

            SaveRefreshRate();
        }


        private void RefreshRightButton_Click(object sender, RoutedEventArgs e)
        {
            int refresh = int.Parse(RefreshTextBox.Text);

            if (refresh < 10)
                RefreshTextBox.Dispatcher.Invoke(new IntCallback(this.UpdateRefreshTextBox), new object[] { refresh + 1 });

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
            string pwd = Encrypt_AES128_ECB_PKCS7(PasswordPwdBox.Password);
            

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
                if ((pwd == DevCfgGlobals.devicePwd) && (pwd == DevCfgGlobals.deviceDefaultPwd))
                {
                    brush = new SolidColorBrush(Colors.Red);
                    LoginTextBlock.Foreground = brush;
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
                brush = new SolidColorBrush(Colors.Red);
                LoginTextBlock.Foreground = brush;
                LoginTextBlock.Text = Globals.LANGUAGE_TABLE[173];
            }
        }
        

        private void SenderCMD03S(string new_pwd)
        {
            String raw_str = new_pwd;
            String enc_str = Encrypt_AES128_ECB_PKCS7(new_pwd);

            StringBuilder pwd_sb = new StringBuilder(enc_str, 256);
            for (int i = 0; i < 256 - enc_str.Length; i++)
                pwd_sb.Append('0');

            string p = FormatPasswordString(new_pwd);
            String num_str;
            if (p.Length < 10)
            {
                StringBuilder bb = new StringBuilder("0", 2);
                bb.Append(p.Length.ToString());
                num_str = bb.ToString();
            }
            else
            {
                num_str = p.Length.ToString();
            }

            num_str = Encrypt_AES128_ECB_PKCS7(num_str);
            StringBuilder num_sb = new StringBuilder(num_str, 256);
            for (int i = 0; i < 256 - num_str.Length; i++)
                num_sb.Append('0');

            string encpwd = pwd_sb.ToString();
            if (DevCfgGlobals.boardType == 1)
                encpwd = enc_str;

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

            if (Globals.COMM_TYPE == "MULTICAST")
            {
                Globals.SendMessage(tmsg);
            }
            else if (Globals.COMM_TYPE == "CLIENTSOCKET")
            {
                try
                {
                    DevCfgGlobals.SendMessage(tmsg);
                    Thread.Sleep(200);
                }
                catch
                {
                }
            }

            _intTns++;
            _strTns = Globals.UpdateTns(_intTns);
        }


        private void ChangePassword()
        {
            Regex pattern0 = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.*[!#$%^*()_+{}|;':,./?])[a-zA-Z0-9!#$%^*()_+{}|;':,./?]{8,32}$");
            Regex pattern1 = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.*[!@#$%^*()_+{}|;':,./?])[a-zA-Z0-9!@#$%^*()_+{}|;':,./?]{8,32}$");

            bool x = false;

            if (DevCfgGlobals.boardType == 1)
            {
                x = pattern1.IsMatch(NewPasswordBox0.Password);
            }
            else
            {
                x = pattern0.IsMatch(NewPasswordBox0.Password);
            }

            if (x)
            {
                if (NewPasswordBox0.Password == NewPasswordBox1.Password)
                {
                    if (_allowPasswordChange)
                    {
                        _allowPasswordChange = false;

                        NewPasswordBox1.IsEnabled = false;
                        NewPasswordBox0.IsEnabled = false;
                        NewPasswordButton.IsEnabled = false;

                        EnableNewPasswordSection(false);

                        NewPasswordTextBlock.Foreground = new SolidColorBrush(Colors.Black);
                        NewPasswordTextBlock.Text = Globals.LANGUAGE_TABLE[176];

                        SenderCMD03S(NewPasswordBox0.Password);
                    }
                }
                else
                {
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
            string logo_name = img.Name + ".png";
            BitmapImage bm = new BitmapImage();
            bm.BeginInit();
            bm.UriSource = new Uri(Globals.INSTALL_PATH + "Images\\DeviceConfiguration\\" + logo_name);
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
            if (e.Key == Key.Return)
            {
                ChangePassword();
            }
            else
            {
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

    }
}
