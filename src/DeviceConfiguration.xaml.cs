/*
 * Builds the device configuration window for one device: the constructor reads the device settings
 * from its arguments into DevCfgGlobals and fields, lays out the tabs, then starts a background
 * packet-processing thread chosen by Globals.COMM_TYPE. In MULTICAST mode it blocks until
 * _listenerReady turns true, and then sends four query commands. After that it starts a background
 * clock thread. The many volatile flags are the state these threads share with the UI thread. The
 * small helper methods only switch groups of controls on or off and change their text colour.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Principal;

namespace CALRILIO
{
    public partial class DeviceConfiguration : Window
    {
        /// <summary>
        /// Volatile so that a write made on one thread is seen by the others, such as the two
        /// background threads started in the constructor. It does not make a read-modify-write
        /// atomic.
        /// </summary>
        private volatile int _refreshTime = -1;
        private volatile int _intTns;
        private volatile string _strTns;
        private volatile bool _stopClock = false;
        private volatile bool _clockThreadUp = true;
        private volatile bool _idleMode = false;
        private volatile bool _serverTabAccessed = false;
        private volatile bool _refreshBtnClicked = false;
        private volatile int _refreshRate;
        private volatile bool _allowPasswordChange = true;

        Dictionary<int, Timezone> timezonesTable = new Dictionary<int, Timezone>();
        Dictionary<string, Timezone> timezonesByVar = new Dictionary<string, Timezone>();
        Dictionary<string, int> pcTimezonesTable = new Dictionary<string, int>();

        volatile string _serialNo;

        volatile bool _listenerReady;
        volatile bool _shouldStop;
        volatile bool _generalChange;
        volatile bool _networkChange;
        volatile bool _accept01R;
        volatile bool _networkAddressPass;
        volatile bool _updateSetClock;
        volatile bool _dateTimeChanged;
        volatile bool _timezoneChanged;
        volatile bool _dateTimePass;
        volatile bool _stopPcClock;
        volatile bool _serverPass;
        volatile bool _serverChange;

        volatile string _physicalAddress;
        volatile bool _showServerTab;
        volatile bool _wasOkButtonEnabled;
        volatile bool _initialServer;
        volatile bool _initialClock;

        volatile string _SecMinHourFocus;

        volatile bool _generalTabFocus;
        volatile bool _networkTabFocus;
        volatile bool _serverTabFocus;
        volatile bool _clockTabFocus;
        volatile bool _ndeTabFocus;

        volatile int _serverChangeMeth;

        List<TextBox> COM_TEXTBOX_LIST = new List<TextBox>();

        Thread _PACKETPROCESSOR;

        private void UpdateTestbox2(String str)
        {
            // AppendText adds no line break. As with any WPF control, it must be called on the UI
            // thread.
            testbox2.AppendText(str);
        }

        public DeviceConfiguration(string deviceSerialNo, string devicePhyAddr, bool serverTab, int tns, bool encrypted, string password, string boardType)
        {
            InitializeComponent();
            // Any other board type string maps to 0. For example, "SMS" gives 1 and "XYZ" gives 0.
            DevCfgGlobals.boardType = boardType == "SMS" ? 1 : 0;
            SetDevCfgWindowLanguage();
            GreyOutClockTab(false);
            FillLists();
            LoadLogos();
            DevCfgGlobals.encrypted = encrypted;
            DevCfgGlobals.devicePwd = password;
            // Only the encrypted form from Encrypt_AES128_ECB_PKCS7 is kept, not the plain
            // default.
            DevCfgGlobals.deviceDefaultPwd = Encrypt_AES128_ECB_PKCS7("SECAdmin1");
            DeviceLockHandler(false);
            // The username, password and unlock controls can be used only when the device was
            // reported as encrypted.
            EnableLoginSection(DevCfgGlobals.encrypted);

            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(Globals.INSTALL_PATH + "Images\\ENGAGE_Logo.png");
                bitmap.EndInit();
                EngageLogo.Source = bitmap;
            }
            catch { NdeTab.Header = "ENGAGE™"; }

            _idleMode = false;
            _serialNo = deviceSerialNo;
            this.Title += ": " + _serialNo;
            // For example, serial "A1" over a client socket gives a title ending in ": A1 [" +
            // LANGUAGE_TABLE[149] + "]".
            if (Globals.COMM_TYPE == "CLIENTSOCKET") this.Title += " " + "[" + Globals.LANGUAGE_TABLE[149] + "]";
            _intTns = tns;
            _strTns = Globals.UpdateTns(_intTns);
            GetTimezones();
            _physicalAddress = devicePhyAddr;
            _showServerTab = serverTab;
            if (_showServerTab)
            {
                EnableServerTab();
                // Both server-method control groups start disabled whenever the server tab is
                // shown.
                this.Method1Items_areEnabled(false);
                this.Method2Items_areEnabled(false);
                // With the server tab shown, five tabs at 130 each fill 650. The other branch
                // fills the same 650 with four tabs at 163 + 162 + 162 + 163. In both branches
                // NdeTab has zero width and is hidden.
                SecurityTab.Width = 130;
                GeneralTab.Width = 130;
                NetworkTab.Width = 130;
                ServerTab.Width = 130;
                ServerTab.Visibility = Visibility.Visible;
                ClockTab.Width = 130;
                NdeTab.Width = 0;
                NdeTab.Visibility = Visibility.Hidden;
            }
            else
            {
                DisableServerTab();
                SecurityTab.Width = 163;
                GeneralTab.Width = 162;
                NetworkTab.Width = 162;
                ServerTab.Width = 0;
                ServerTab.Visibility = Visibility.Hidden;
                ClockTab.Width = 163;
                NdeTab.Width = 0;
                NdeTab.Visibility = Visibility.Hidden;
            }

            _generalTabFocus = true;
            _networkTabFocus = false;
            _serverTabFocus = false;
            _clockTabFocus = false;
            _ndeTabFocus = false;

            _listenerReady = false;
            _shouldStop = false;
            _generalChange = false;
            _networkChange = false;
            _serverChange = false;
            _dateTimeChanged = false;
            _timezoneChanged = false;
            _networkAddressPass = true;
            // No thread is created for any other COMM_TYPE value. The two Start steps that follow
            // depend on one of these branches having run.
            if (Globals.COMM_TYPE == "MULTICAST") _PACKETPROCESSOR = new Thread(new ThreadStart(DevCfgPacketProcessor));
            else if (Globals.COMM_TYPE == "CLIENTSOCKET") _PACKETPROCESSOR = new Thread(new ThreadStart(ClientPacketProcessor));
            // As a background thread, it does not keep the process alive once the windows close.
            _PACKETPROCESSOR.IsBackground = true;
            _PACKETPROCESSOR.Start();
            DevCfgGlobals.ipAddrDotEnabledBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            DevCfgGlobals.ipAddrDotDisabledBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FBFBFB");
            DevCfgGlobals.greyBrush = new SolidColorBrush(Colors.Gray);
            DevCfgGlobals.blackBrush = new SolidColorBrush(Colors.Black);
            LoadRefreshRate();
            // This runs after LoadRefreshRate and reads whatever text the box holds at that point.
            // int.Parse throws if that text is not a whole number.
            _refreshRate = int.Parse(RefreshTextBox.Text);

            // It is set before the first query goes out, so it is already true when a reply to
            // CMD01Q can arrive.
            this._accept01R = true;

            // Only MULTICAST waits. The loop exits only after another thread sets _listenerReady.
            // Until then it blocks the constructor on the UI thread, checking every 100 ms.
            if (Globals.COMM_TYPE == "MULTICAST") { while (!_listenerReady) { Thread.Sleep(100); } }

            // The four queries are sent in a fixed order, 01, 02, 04 and then 11, and only after
            // the listener is ready.
            SenderCMD01Q();
            SenderCMD02Q();
            SenderCMD04Q();
            SenderCMD11Q();

            // The clock thread starts last, after all initial queries have been sent.
            Thread clockThread = new Thread(new ThreadStart(ClockSender));
            clockThread.IsBackground = true;
            clockThread.Start();
        }

        private void GreyOutClockTab(bool active)
        {
            // Only Foreground changes here, so the controls stay enabled even while they are drawn
            // grey. The constructor passes false, so these controls start out grey.
            if (active)
            {
                LocalTimeZoneLabel.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                TimezoneComboBox.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                DstLabel.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                SyncClockToPcCheckBox.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
            }
            else
            {
                LocalTimeZoneLabel.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("Gray");
                TimezoneComboBox.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("Gray");
                DstLabel.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("Gray");
                SyncClockToPcCheckBox.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("Gray");
            }
        }

        private void EnableLoginSection(bool b)
        {
            // One flag drives both the enabled state and the label colour: true gives enabled
            // controls with black labels, and false gives disabled controls with grey labels.
            UsernameTextBox.IsEnabled = b;
            PasswordPwdBox.IsEnabled = b;
            UnlockButton.IsEnabled = b;

            SolidColorBrush solidColorBrush = new SolidColorBrush(Colors.Black);
            if (!b) solidColorBrush = new SolidColorBrush(Colors.Gray);
            UsernameLabel.Foreground = solidColorBrush;
            PasswordLabel.Foreground = solidColorBrush;
        }

        private void EnableNewPasswordSection(bool b)
        {
            // This follows the same pattern as EnableLoginSection, and also recolours the password
            // requirements text block.
            NewPasswordBox0.IsEnabled = b;
            NewPasswordBox1.IsEnabled = b;
            NewPasswordButton.IsEnabled = b;

            SolidColorBrush solidColorBrush = new SolidColorBrush(Colors.Black);
            if (!b) solidColorBrush = new SolidColorBrush(Colors.Gray);
            NewPwReqTextBlock.Foreground = solidColorBrush;
            NewPasswordLabel0.Foreground = solidColorBrush;
            NewPasswordLabel1.Foreground = solidColorBrush;
        }

    }
}
