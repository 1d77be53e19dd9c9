/*
 * Shows a small error dialog whose message is picked by the constructor's code. Codes 1 to 4 each
 * select a fixed LANGUAGE_TABLE entry, and any other value leaves the label as the XAML sets it.
 * The OK button closes it; NdeLockLinking opens it with code 3 after a refresh timeout.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALRILIO
{
    public partial class ReselectDevice : System.Windows.Window
    {
        public ReselectDevice(int a)
        {
            InitializeComponent();
            Title = Globals.LANGUAGE_TABLE[103];
            switch (a)
            {
                case 1:
                    ErrorMessageLabel.Content = Globals.LANGUAGE_TABLE[104];
                    break;
                case 2:
                    ErrorMessageLabel.Content = Globals.LANGUAGE_TABLE[161];
                    break;
                case 3:
                    ErrorMessageLabel.Content = Globals.LANGUAGE_TABLE[162];
                    break;
                case 4:
                    ErrorMessageLabel.Content = Globals.LANGUAGE_TABLE[189];
                    break;
            }
            OkButton.Content = Globals.LANGUAGE_TABLE[40];
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
