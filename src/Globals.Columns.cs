/*
 * Creates two GridViews and fourteen GridViewColumns once, as static fields of Globals, so every
 * window uses the same column objects.
 */
using System.Windows.Controls;

namespace CALRILIO
{
    // The list views' columns; MainWindow.SetUpColumns fills them
    public static partial class Globals
    {
        public static GridView DEVICES_GRIDVIEW = new GridView();
        public static GridView NICS_GRIDVIEW = new GridView();
        /// <summary>
        /// Twelve device columns numbered 00 to 11, then two adapter columns numbered 0 and 1.
        /// </summary>
        public static GridViewColumn COL00_DEVICETYPE = new GridViewColumn(), COL01_SERIALNUMBER = new GridViewColumn(), COL02_IPADDRESS = new GridViewColumn(),
            COL03_SERVERCONFIG = new GridViewColumn(), COL04_STATUS = new GridViewColumn(), COL05_DEVICEID = new GridViewColumn(), COL06_PHYSICALADDRESS = new GridViewColumn(),
            COL07_LOGICALNAME = new GridViewColumn(), COL08_LOCATION = new GridViewColumn(), COL09_TIMEZONE = new GridViewColumn(), COL10_KERNEL = new GridViewColumn(),
            COL11_ENCRYPTION = new GridViewColumn(), COL0_NICNAME = new GridViewColumn(), COL1_NICIP = new GridViewColumn();
    }
}
