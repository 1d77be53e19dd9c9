/*
 * Shows the About dialog: it loads a banner image from the install folder, leaving the banner
 * empty if loading fails, shows the running assembly's version, and takes the title and OK text
 * from the language table.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Reflection;      //for getting assembly filename
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace CALRILIO
{
    /// <summary>
    /// Interaction logic for AboutMenuItemWindow.xaml
    /// </summary>
    public partial class AboutMenuItemWindow : Window
    {
        public AboutMenuItemWindow()
        {
            InitializeComponent();
            try
            {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(Globals.INSTALL_PATH + "Images\\VI_Logo.jpg");
            bitmapImage.EndInit();
            VI_Banner.Source = bitmapImage;
            }
            catch
            {
            }
            VersionLabel.Content = "Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + " Multilingual";
            string title = "";
            // Starts at index 1, so entry 0 of row 1 is skipped and the remaining entries are
            // joined with no separator.
            for (int i = 1; i < Globals.LANGUAGE_TABLE[1].Length; i++)
            {
                title += Globals.LANGUAGE_TABLE[1][i];
            }
            this.Title = title;
            OkButton.Content = Globals.LANGUAGE_TABLE[40];
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
