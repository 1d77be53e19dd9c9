/*
 * Builds a WPF window by loading its XAML-defined layout in the parameterless constructor.
 */
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Security.Principal;

namespace CALRILIO
{
    /// <summary>
    /// Interaction logic for DeviceConfiguration.xaml
    /// </summary>
    public partial class DeviceConfiguration : Window
    {
        public DeviceConfiguration()
        {
            // Named XAML elements exist only after this call.
            InitializeComponent();
        }
    }
}
