/*
 * Handles edits on the general and network tabs of the device configuration window. Each edit sets
 * _generalChange or _networkChange and enables DevCfgOkButton, so OK stays off until something is
 * touched. The addressing-method combo box and the DNS radio buttons switch groups of address
 * boxes on or off. They record the choice as strings in DevCfgGlobals (dataIpcfgsrc, dnsAuto), and
 * the search path text is copied there on every change. Focus and mouse-capture handlers select a
 * box's whole text, so a new value replaces the old one instead of being appended to it. The
 * handlers here only ever set the two flags to true and never reset them.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;

using System.Xml.XPath;


namespace CALRILIO
{
    /// <summary>
    /// Interaction logic for DeviceConfiguration.xaml
    /// </summary>
    public partial class DeviceConfiguration : Window
    {

        /// <summary>
        /// Switching the addressing method always marks the network settings as changed and enables
        /// OK, even when the same mode is picked again. Index 0 means static and index 1 means
        /// DHCP, so these indices must match the item order in MethodComboBox. Any other index
        /// still marks a change but leaves the fields and the globals as they were. While the
        /// device is locked, the boxes stay as DeviceLockHandler set them.
        /// </summary>
        private void MethodComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The lock check comes first, so a selection made while DevCfgGlobals.unlocked is
            // false neither sets _networkChange nor enables OK, and dataIpcfgsrc keeps its old
            // value.
            if (!DevCfgGlobals.unlocked) return;

            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
          
            // Each control is updated through Dispatcher.Invoke, which runs the callback
            // synchronously on that control's dispatcher thread and returns only when it is done.
            // All rows are therefore switched before the globals at the end of the branch change.
            if (MethodComboBox.SelectedIndex == 0)      // STATIC 
            {
                // A row is switched as one unit: its border with true, its four octet boxes with
                // "ON", then its three dot separators with true. The subnet and gateway rows below
                // follow the same order, so a new row added here should do the same.
                IpAddrBorder.Dispatcher.Invoke(new BooleanCallback(IpAddrBorder_isEnabled), true);

                
                IpAddr1of4.Dispatcher.Invoke(new StringCallback(EnableIpAddr1of4), "ON");
                IpAddr2of4.Dispatcher.Invoke(new StringCallback(EnableIpAddr2of4), "ON");
                IpAddr3of4.Dispatcher.Invoke(new StringCallback(EnableIpAddr3of4), "ON");
                IpAddr4of4.Dispatcher.Invoke(new StringCallback(EnableIpAddr4of4), "ON");


                IpAddrDot1of3.Dispatcher.Invoke(new BooleanCallback(IpAddrDot1of3_isEnabled), true);
                IpAddrDot2of3.Dispatcher.Invoke(new BooleanCallback(IpAddrDot2of3_isEnabled), true);
                IpAddrDot3of3.Dispatcher.Invoke(new BooleanCallback(IpAddrDot3of3_isEnabled), true);


                SubnetBorder.Dispatcher.Invoke(new BooleanCallback(SubnetBorder_isEnabled), true);
                Subnet1of4.Dispatcher.Invoke(new StringCallback(EnableSubnet1of4), "ON");
                Subnet2of4.Dispatcher.Invoke(new StringCallback(EnableSubnet2of4), "ON");
                Subnet3of4.Dispatcher.Invoke(new StringCallback(EnableSubnet3of4), "ON");
                Subnet4of4.Dispatcher.Invoke(new StringCallback(EnableSubnet4of4), "ON");

                SubnetDot1of3.Dispatcher.Invoke(new BooleanCallback(SubnetDot1of3_isEnabled), true);
                SubnetDot2of3.Dispatcher.Invoke(new BooleanCallback(SubnetDot2of3_isEnabled), true);
                SubnetDot3of3.Dispatcher.Invoke(new BooleanCallback(SubnetDot3of3_isEnabled), true);


                GatewayBorder.Dispatcher.Invoke(new BooleanCallback(GatewayBorder_isEnabled), true);
                Gateway1of4.Dispatcher.Invoke(new StringCallback(EnableGateway1of4), "ON");
                Gateway2of4.Dispatcher.Invoke(new StringCallback(EnableGateway2of4), "ON");
                Gateway3of4.Dispatcher.Invoke(new StringCallback(EnableGateway3of4), "ON");
                Gateway4of4.Dispatcher.Invoke(new StringCallback(EnableGateway4of4), "ON");

                GatewayDot1of3.Dispatcher.Invoke(new BooleanCallback(GatewayDot1of3_isEnabled), true);
                GatewayDot2of3.Dispatcher.Invoke(new BooleanCallback(GatewayDot2of3_isEnabled), true);
                GatewayDot3of3.Dispatcher.Invoke(new BooleanCallback(GatewayDot3of3_isEnabled), true);


                // Automatic DNS is turned off and manual DNS is enabled and checked, so a static
                // address is always paired with manually entered DNS servers. dnsAuto is set to
                // "False" below so the stored value matches the checked button.
                AutoDnsRadioButton.Dispatcher.Invoke(new StringCallback(EnableAutoDns), "OFF");
                ManualDnsRadioButton.Dispatcher.Invoke(new StringCallback(EnableManualDns), "ON");
                ManualDnsRadioButton.Dispatcher.Invoke(new VoidCallback (CheckManualDns));

                // Selecting index 0 always leaves dataIpcfgsrc == "static" and dnsAuto == "False",
                // even if automatic DNS was chosen before the switch.
                DevCfgGlobals.dataIpcfgsrc = "static";
                DevCfgGlobals.dnsAuto = "False";
            }
            else if (MethodComboBox.SelectedIndex == 1)       // DHCP
            {


                // DHCP reverses the static branch for the address, subnet and gateway rows,
                // passing false and "OFF" in the same border, boxes, dots order.
                IpAddrBorder.Dispatcher.Invoke(new BooleanCallback(IpAddrBorder_isEnabled), false);
                IpAddr1of4.Dispatcher.Invoke(new StringCallback(EnableIpAddr1of4), "OFF");
                IpAddr2of4.Dispatcher.Invoke(new StringCallback(EnableIpAddr2of4), "OFF");
                IpAddr3of4.Dispatcher.Invoke(new StringCallback(EnableIpAddr3of4), "OFF");
                IpAddr4of4.Dispatcher.Invoke(new StringCallback(EnableIpAddr4of4), "OFF");
                IpAddrDot1of3.Dispatcher.Invoke(new BooleanCallback(IpAddrDot1of3_isEnabled), false);
                IpAddrDot2of3.Dispatcher.Invoke(new BooleanCallback(IpAddrDot2of3_isEnabled), false);
                IpAddrDot3of3.Dispatcher.Invoke(new BooleanCallback(IpAddrDot3of3_isEnabled), false);

                SubnetBorder.Dispatcher.Invoke(new BooleanCallback(SubnetBorder_isEnabled), false);
                Subnet1of4.Dispatcher.Invoke(new StringCallback(EnableSubnet1of4), "OFF");
                Subnet2of4.Dispatcher.Invoke(new StringCallback(EnableSubnet2of4), "OFF");
                Subnet3of4.Dispatcher.Invoke(new StringCallback(EnableSubnet3of4), "OFF");
                Subnet4of4.Dispatcher.Invoke(new StringCallback(EnableSubnet4of4), "OFF");
                SubnetDot1of3.Dispatcher.Invoke(new BooleanCallback(SubnetDot1of3_isEnabled), false);
                SubnetDot2of3.Dispatcher.Invoke(new BooleanCallback(SubnetDot2of3_isEnabled), false);
                SubnetDot3of3.Dispatcher.Invoke(new BooleanCallback(SubnetDot3of3_isEnabled), false);

                GatewayBorder.Dispatcher.Invoke(new BooleanCallback(GatewayBorder_isEnabled), false);
                Gateway1of4.Dispatcher.Invoke(new StringCallback(EnableGateway1of4), "OFF");
                Gateway2of4.Dispatcher.Invoke(new StringCallback(EnableGateway2of4), "OFF");
                Gateway3of4.Dispatcher.Invoke(new StringCallback(EnableGateway3of4), "OFF");
                Gateway4of4.Dispatcher.Invoke(new StringCallback(EnableGateway4of4), "OFF");
                GatewayDot1of3.Dispatcher.Invoke(new BooleanCallback(GatewayDot1of3_isEnabled), false);
                GatewayDot2of3.Dispatcher.Invoke(new BooleanCallback(GatewayDot2of3_isEnabled), false);
                GatewayDot3of3.Dispatcher.Invoke(new BooleanCallback(GatewayDot3of3_isEnabled), false);

                // Both DNS buttons are enabled, but neither is checked here and dnsAuto is left
                // alone. For example, going from static to DHCP keeps dnsAuto at "False" until the
                // user picks automatic DNS.
                AutoDnsRadioButton.Dispatcher.Invoke(new StringCallback(EnableAutoDns), "ON");
                ManualDnsRadioButton.Dispatcher.Invoke(new StringCallback(EnableManualDns), "ON");

                DevCfgGlobals.dataIpcfgsrc = "dhcp";
            }
        }


        /// <summary>
        /// Selecting the whole octet on focus means that typing after tabbing in replaces the old
        /// value rather than adding digits to it. The same pattern is used for every box below.
        /// </summary>
        private void IpAddr1of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IpAddr1of4.SelectAll();
        }
        private void IpAddr2of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IpAddr2of4.SelectAll();
        }
        private void IpAddr3of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IpAddr3of4.SelectAll();
        }
        private void IpAddr4of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IpAddr4of4.SelectAll();
        }


        /// <summary>
        /// Each octet TextChanged handler only sets _networkChange and enables OK; no digit or
        /// range check is made here. WPF raises TextChanged for text set from code as well as typed
        /// text, so filling a box from code also sets the flag.
        /// </summary>
        private void IpAddr1of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void IpAddr2of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void IpAddr3of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void IpAddr4of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }

        /// <summary>
        /// Subnet boxes use the same select-all on focus as the address boxes.
        /// </summary>
        private void Subnet1of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Subnet1of4.SelectAll();
        }
        private void Subnet2of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Subnet2of4.SelectAll();
        }
        private void Subnet3of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Subnet3of4.SelectAll();
        }
        private void Subnet4of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Subnet4of4.SelectAll();
        }


        /// <summary>
        /// Any subnet edit counts as a network change, including clearing a box to empty or
        /// retyping the value it already had.
        /// </summary>
        private void Subnet1of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void Subnet2of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void Subnet3of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void Subnet4of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }

        /// <summary>
        /// Gateway boxes use the same select-all on focus as the address boxes.
        /// </summary>
        private void Gateway1of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Gateway1of4.SelectAll();
        }
        private void Gateway2of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Gateway2of4.SelectAll();
        }
        private void Gateway3of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Gateway3of4.SelectAll();
        }
        private void Gateway4of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Gateway4of4.SelectAll();
        }


        /// <summary>
        /// Any gateway edit counts as a network change, in the same way as the address and subnet
        /// boxes.
        /// </summary>
        private void Gateway1of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void Gateway2of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void Gateway3of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void Gateway4of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }

        /// <summary>
        /// One handler serves both DNS radio buttons and tells them apart by comparing the button's
        /// Content text with the language table entries. The button labels must therefore come from
        /// those same entries, or neither branch runs and nothing changes. Precondition: sender is
        /// a RadioButton whose Content is set.
        /// </summary>
        private void dnsRadioButtons(object sender, RoutedEventArgs e)
        {
            
            System.Windows.Controls.RadioButton rb = sender as System.Windows.Controls.RadioButton;

            // get the language table value for autodns description
            if (rb.Content.ToString() == Globals.LANGUAGE_TABLE[56])
            {

                // Clearing the other button by hand keeps exactly one DNS choice checked.
                ManualDnsRadioButton.IsChecked = false;
                // Automatic DNS disables the search path and all three DNS address rows.
                // ipAddrDotDisabledBrush paints their borders and dots, and ipAddrDotEnabledBrush restores them
                // in the manual branch. The two brushes must stay paired this way so the disabled
                // look is undone.
                SearchPathTextBox.IsEnabled = false;
                PrimaryDnsBorder.Background = DevCfgGlobals.ipAddrDotDisabledBrush;
                DnsPrimary1of4.IsEnabled = false;
                DnsPrimary2of4.IsEnabled = false;
                DnsPrimary3of4.IsEnabled = false;
                DnsPrimary4of4.IsEnabled = false;
                PrimaryDot1of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush;
                PrimaryDot2of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush;
                PrimaryDot3of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush;

                SecondaryDnsBorder.Background = DevCfgGlobals.ipAddrDotDisabledBrush;
                DnsSecondary1of4.IsEnabled = false;
                DnsSecondary2of4.IsEnabled = false;
                DnsSecondary3of4.IsEnabled = false;
                DnsSecondary4of4.IsEnabled = false;
                SecondaryDot1of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush;
                SecondaryDot2of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush;
                SecondaryDot3of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush;
                TertiaryDnsBorder.Background = DevCfgGlobals.ipAddrDotDisabledBrush;

                DnsTertiary1of4.IsEnabled = false;
                DnsTertiary2of4.IsEnabled = false;
                DnsTertiary3of4.IsEnabled = false;
                DnsTertiary4of4.IsEnabled = false;
                TertiaryDot1of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush;
                TertiaryDot2of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush;
                TertiaryDot3of3.Background = DevCfgGlobals.ipAddrDotDisabledBrush;


                // dnsAuto is stored as the string "True" or "False", not as a bool. The DNS
                // address boxes are only disabled by this branch; their text is not cleared.
                DevCfgGlobals.dnsAuto = "True";

                // No lock check is made in this handler, so a DNS choice marks a network change
                // whatever the value of DevCfgGlobals.unlocked.
                _networkChange = true;
                DevCfgOkButton.IsEnabled = true;
            }
            // get the language table value for manual dns description
            else if (rb.Content.ToString() == Globals.LANGUAGE_TABLE[57])
            {
                // This branch mirrors the automatic one: every box disabled there is enabled here,
                // the search path box is reopened, and dnsAuto becomes "False".
                AutoDnsRadioButton.IsChecked = false;
                SearchPathTextBox.IsEnabled = true;
                PrimaryDnsBorder.Background = DevCfgGlobals.ipAddrDotEnabledBrush;
                DnsPrimary1of4.IsEnabled = true;
                DnsPrimary2of4.IsEnabled = true;
                DnsPrimary3of4.IsEnabled = true;
                DnsPrimary4of4.IsEnabled = true;
                PrimaryDot1of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush;
                PrimaryDot2of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush;
                PrimaryDot3of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush;

                SecondaryDnsBorder.Background = DevCfgGlobals.ipAddrDotEnabledBrush;
                DnsSecondary1of4.IsEnabled = true;
                DnsSecondary2of4.IsEnabled = true;
                DnsSecondary3of4.IsEnabled = true;
                DnsSecondary4of4.IsEnabled = true;
                SecondaryDot1of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush;
                SecondaryDot2of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush;
                SecondaryDot3of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush;

                TertiaryDnsBorder.Background = DevCfgGlobals.ipAddrDotEnabledBrush;
                DnsTertiary1of4.IsEnabled = true;
                DnsTertiary2of4.IsEnabled = true;
                DnsTertiary3of4.IsEnabled = true;
                DnsTertiary4of4.IsEnabled = true;
                TertiaryDot1of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush;
                TertiaryDot2of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush;
                TertiaryDot3of3.Background = DevCfgGlobals.ipAddrDotEnabledBrush;



                DevCfgGlobals.dnsAuto = "False";

                _networkChange = true;
                DevCfgOkButton.IsEnabled = true;
            }

        }

        /// <summary>
        /// The search path box selects all its text on focus, like the octet boxes.
        /// </summary>
        private void SearchPathTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SearchPathTextBox.SelectAll();

        }
        private void SearchPathTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the search path is copied into DevCfgGlobals as it is typed; the octet boxes
            // only raise the flag. Clearing the box stores an empty string.
            DevCfgGlobals.dnsSrchpath = SearchPathTextBox.Text;
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        /// <summary>
        /// Primary DNS boxes select all their text on focus, like the address boxes.
        /// </summary>
        private void DnsPrimary1of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DnsPrimary1of4.SelectAll();
        }
        private void DnsPrimary2of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DnsPrimary2of4.SelectAll();
        }
        private void DnsPrimary3of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DnsPrimary3of4.SelectAll();
        }
        private void DnsPrimary4of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DnsPrimary4of4.SelectAll();
        }

        /// <summary>
        /// A primary DNS edit marks a network change even while automatic DNS is chosen, because
        /// the flag is set whatever the radio buttons show.
        /// </summary>
        private void DnsPrimary1of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void DnsPrimary2of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void DnsPrimary3of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void DnsPrimary4of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }

        /// <summary>
        /// Secondary DNS boxes select all their text on focus, like the primary ones.
        /// </summary>
        private void DnsSecondary1of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DnsSecondary1of4.SelectAll();
        }
        private void DnsSecondary2of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DnsSecondary2of4.SelectAll();
        }
        private void DnsSecondary3of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DnsSecondary3of4.SelectAll();
        }
        private void DnsSecondary4of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DnsSecondary4of4.SelectAll();
        }

        /// <summary>
        /// A secondary DNS edit marks a network change in the same way as a primary one.
        /// </summary>
        private void DnsSecondary1of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void DnsSecondary2of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void DnsSecondary3of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void DnsSecondary4of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }


        /// <summary>
        /// Tertiary DNS boxes select all their text on focus, like the primary ones.
        /// </summary>
        private void DnsTertiary1of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DnsTertiary1of4.SelectAll();
        }
        private void DnsTertiary2of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DnsTertiary2of4.SelectAll();
        }
        private void DnsTertiary3of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DnsTertiary3of4.SelectAll();
        }
        private void DnsTertiary4of4_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DnsTertiary4of4.SelectAll();
        }

        /// <summary>
        /// A tertiary DNS edit marks a network change in the same way as a primary one.
        /// </summary>
        private void DnsTertiary1of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void DnsTertiary2of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void DnsTertiary3of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        private void DnsTertiary4of4_TextChanged(object sender, TextChangedEventArgs e)
        {
            _networkChange = true;
            DevCfgOkButton.IsEnabled = true;
        }

        /// <summary>
        /// A mouse click places the caret and would undo the focus selection.
        /// IsMouseCapturedChanged fires as the box takes the mouse and again as it releases it
        /// during a click. Selecting all both times leaves the whole octet selected after the
        /// button comes up.
        /// </summary>
        private void IpAddr1of4_IsMouseCapturedChanged (object sender, DependencyPropertyChangedEventArgs e)
        {
            IpAddr1of4.SelectAll();
        }
        private void IpAddr2of4_IsMouseCapturedChanged (object sender, DependencyPropertyChangedEventArgs e)
        {
            IpAddr2of4.SelectAll();
        }
        private void IpAddr3of4_IsMouseCapturedChanged (object sender, DependencyPropertyChangedEventArgs e)
        {
            IpAddr3of4.SelectAll();
        }
        private void IpAddr4of4_IsMouseCapturedChanged (object sender, DependencyPropertyChangedEventArgs e)
        {
			IpAddr4of4.SelectAll();
        }

        /// <summary>
        /// Subnet boxes re-select their text on mouse capture changes, as the address boxes do.
        /// </summary>
        private void Subnet1of4_IsMouseCapturedChanged (object sender, DependencyPropertyChangedEventArgs e)
        {
			Subnet1of4.SelectAll();
        }
        private void Subnet2of4_IsMouseCapturedChanged (object sender, DependencyPropertyChangedEventArgs e)
        {
			Subnet2of4.SelectAll();
        }
        private void Subnet3of4_IsMouseCapturedChanged (object sender, DependencyPropertyChangedEventArgs e)
        {
			Subnet3of4.SelectAll();
        }
        private void Subnet4of4_IsMouseCapturedChanged (object sender, DependencyPropertyChangedEventArgs e)
        {
			Subnet4of4.SelectAll();
        }

        /// <summary>
        /// Gateway boxes re-select their text on mouse capture changes, as the address boxes do.
        /// </summary>
        private void Gateway1of4_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
			Gateway1of4.SelectAll();
        }
        private void Gateway2of4_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
			Gateway2of4.SelectAll();
        }
        private void Gateway3of4_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
			Gateway3of4.SelectAll();
        }
        private void Gateway4of4_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
			Gateway4of4.SelectAll();
        }


        /// <summary>
        /// Primary DNS boxes re-select their text on mouse capture changes, as the address boxes
        /// do.
        /// </summary>
        private void DnsPrimary1of4_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DnsPrimary1of4.SelectAll();
        }
        private void DnsPrimary2of4_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DnsPrimary2of4.SelectAll();
        }
        private void DnsPrimary3of4_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DnsPrimary3of4.SelectAll();
        }

        /// <summary>
        /// An edit of the general tab marks a general change and enables OK.
        /// </summary>
        private void LogicalNameTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _generalChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        /// <summary>
        /// The location box sets the same _generalChange flag as the logical name box, so the flag
        /// does not record which of the two was edited.
        /// </summary>
        private void LocationTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _generalChange = true;
            DevCfgOkButton.IsEnabled = true;
        }
        /// <summary>
        /// The general tab boxes select all their text on focus, as the network boxes do.
        /// </summary>
        private void LogicalNameTextbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            LogicalNameTextbox.SelectAll();
        }
        private void LocationTextbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            LocationTextbox.SelectAll();
        }
    }	
}
