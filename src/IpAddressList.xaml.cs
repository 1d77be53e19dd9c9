/*
 * Shows the local machine's IP addresses from a DNS lookup of its own host name and records the
 * user's pick in shared static fields. Selecting an entry enables OK and stores its text in
 * DevCfgGlobals.selectedIpAddress. OK also sets DevCfgGlobals.ipAddressListSelected, and Close
 * only closes, so a caller should check that flag before using the stored address.
 */
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace CALRILIO
{
    /// <summary>
    /// Interaction logic for IpAddressList.xaml
    /// </summary>
    public partial class IpAddressList : Window
    {
        public IpAddressList()
        {
            InitializeComponent();

            // Labels and buttons
            Title = Globals.LANGUAGE_TABLE[111];
            SelectIpAddrLabel.Content = Globals.LANGUAGE_TABLE[112];
            OkButton.Content = Globals.LANGUAGE_TABLE[40];
            CloseButton.Content = Globals.LANGUAGE_TABLE[41];

            string hostName = Dns.GetHostName(); // Retrive the Name of HOST

            // Get the IP
            IPHostEntry myIP = Dns.GetHostByName(hostName);
            foreach (IPAddress ipa in myIP.AddressList)
            {
                // Addresses are added as strings, so the selected item's text is the address in
                // its usual textual form.
                IpAddrListBox.Items.Add(ipa.ToString());
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set only here, so closing any other way leaves it unchanged.
            DevCfgGlobals.ipAddressListSelected = true;
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void IpAddrListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OkButton.IsEnabled = true;
            DevCfgGlobals.selectedIpAddress = IpAddrListBox.SelectedItem.ToString();
        }
    }
}
