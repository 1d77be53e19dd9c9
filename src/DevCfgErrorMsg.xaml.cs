/*
 * Modal error window whose title, message and OK text come from LANGUAGE_TABLE; OK only closes it.
 */
#region

using System.Net.Sockets;
using System.Windows;

#endregion

namespace CALRILIO
{
    public partial class DevCfgErrorMsg : System.Windows.Window
    {
        public DevCfgErrorMsg()
        {
            InitializeComponent();

            Title = Globals.LANGUAGE_TABLE[117];
            ErrorMessage.Content = Globals.LANGUAGE_TABLE[118];
            OkButton.Content = Globals.LANGUAGE_TABLE[40];
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
