/*
 * Shows a WPF window whose title, two labels and button caption come from Globals.LANGUAGE_TABLE
 * by index, and closes it on button click.
 */
using System.Windows;

namespace CALRILIO
{
    public partial class UdpClientClash : Window
    {
        public UdpClientClash()
        {
            InitializeComponent();
            // Text is assigned after InitializeComponent, since the named XAML controls exist only
            // once it has run.
            this.Title = Globals.LANGUAGE_TABLE[103];
            this.Label0.Content = Globals.LANGUAGE_TABLE[107];
            this.Label1.Content = Globals.LANGUAGE_TABLE[108];
            this.CloseButton.Content = Globals.LANGUAGE_TABLE[40];
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
