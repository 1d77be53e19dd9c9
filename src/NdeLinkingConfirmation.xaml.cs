/*
 * Confirmation dialog that shows a channel, gateway, NDE and device type and asks whether to link
 * them. The answer is not returned by the window. Link sets NdeGlobals.LINK to true, Cancel sets
 * it to false, and the caller reads that static after the dialog closes.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace CALRILIO
{
    public static class NdeGlobals
    {
        /// <summary>
        /// The value is shared across all dialog instances. Closing the window without either
        /// button leaves the previous value in place.
        /// </summary>
        public static bool LINK = false;
    }

    /// <summary>
    /// Interaction logic for NdeLinkingConfirmation.xaml
    /// </summary>
    public partial class NdeLinkingConfirmation : Window
    {
        volatile string _channel;
        volatile string _gateway;
        volatile string _nde;
        volatile string _lockType;

        void SetLanguage()
        {
            Title = Globals.LANGUAGE_TABLE[147];
            MainLabel.Content = Globals.LANGUAGE_TABLE[133] + " " + _channel + "   GW " + _gateway + "   " + Globals.LANGUAGE_TABLE[188] + " " + _nde;
            DeviceTypeLabel.Content = Globals.LANGUAGE_TABLE[42] + " " + _lockType;
            MainTextBlock.Text = Globals.LANGUAGE_TABLE[148]; 
            LinkButton.Content = Globals.LANGUAGE_TABLE[141];
            CancelButton.Content = Globals.LANGUAGE_TABLE[155];
        }

        /// <summary>
        /// The fields must be assigned before SetLanguage runs, because the label texts are built
        /// from them. The pim argument is the value shown as the gateway.
        /// </summary>
        public NdeLinkingConfirmation(string channel, string pim, string nde, string lockType)
        {
            InitializeComponent();
            _channel = channel;
            _gateway = pim;
            _nde = nde;
            _lockType = lockType;
            SetLanguage();
        }

        private void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            // The result is written before Close so it is in place when the caller resumes.
            NdeGlobals.LINK = true;
            Thread.Sleep(100);
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            NdeGlobals.LINK = false;
            Thread.Sleep(100);
            Close();
        }
    }
}
