using System;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Windows.Media;
using System.Xml;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace CALRILIO
{
	//Comparable to include file in C - all classes that need it should reference DevCfgGlobals
    public static class DevCfgGlobals
    {
        public static Boolean encrypted = false;
        public static Boolean unlocked = false;
        public static string hdrMsgCmd, hdrMsgFlag, hdrSrcPhy, dataHostname, dataIpaddr, dataIpcfgsrc, dataNetmask, dataGateway, dnsAuto, dnsSrchpath, dnsSvr01, dnsSvr02, dnsSvr03, devTimezone, logName, location, svrMeth, svrUrl, svrFqdn, svrIpaddr,
                     svrPort, devicePwd, deviceDefaultPwd, clkSec, clkMin, clkHour, clkAmPm, clkMday, clkMon, clkYear, clkIsdst, clkTzId, clkTzDesc, clkTzName, clkTzVar, clkTzDst, newSec, newMin, newHour, newAmPm, newMday, newMon, newYear, newIsdst,
                     newTzId, newTzDesc, newTzName, newTzVar, newTzDst, utcSec, utcMin, utcHour, utcMday, utcMon, utcYear, utcWday, utcYday, utcIsdst, pimChannel, pimNum, pimComm, pimLo, pimHi;
        public static int boardType;
        public static string TIMEZONE_LANGUAGE_FILE;
        public static SolidColorBrush ipAddrDotEnabledBrush, ipAddrDotDisabledBrush, greyBrush, blackBrush;
		public static Boolean ipAddressListSelected = false;
		public static string selectedIpAddress;

        /// <summary>
        /// Any failure in parsing, encrypting or writing is swallowed, so callers never see an
        /// error. Text that is not XML (the direct-IP answer) goes out unchanged.
        /// </summary>
        public static void SendMessage(string msg)
        {
			//Encrypt SET and ACTION commands, and queries other than 01, 02, 04, 09 and 11
			try
			{
				string command, flag;
				using (XmlReader reader = XmlReader.Create(new StringReader(msg)))
				{
					reader.ReadToFollowing("CMD");
					// A message with no readable CMD element gets command "N/A", which is never in
					// the plain list.
					try { command = reader.ReadElementContentAsString(); } catch { command = "N/A"; };
					reader.MoveToNextAttribute();
					// If the flag cannot be read it becomes "N/A", which is not "Q", so the
					// message is encrypted.
					try { flag = reader.ReadElementContentAsString(); } catch { flag = "N/A"; };
				}
				if (flag == "Q")    //encrypt if query, exclude commands 01, 02, 04, 09, & 11
                {
					// Only a "Q" flag with command 01, 02, 04, 09 or 11 goes out unencrypted;
					// every other combination is encrypted.
					if ((command != "01") && (command != "02") && (command != "04") && (command != "09") && (command != "11"))      //no encryption needed for these queries
						msg = System.Text.Encoding.Default.GetString(Globals.EncryptionHandler(msg));
				}
				else      //encrypt if set or action
					msg = System.Text.Encoding.Default.GetString(Globals.EncryptionHandler(msg));
			}
			catch
			{
				// Not XML: sent as it is
			}

             try
             {
                 byte[] sendmsg = Encoding.ASCII.GetBytes(msg);
                 Globals.STREAM.Write(sendmsg, 0, sendmsg.Length);
             }
             catch
             {

             }
        }
    }

    public class Timezone
    {
        private int _id;
        private string _desc;
        private string _var;
        private string _dst;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string desc
        {
            get { return _desc; }
            set { _desc = value; }
        }

        public string @var
        {
            get { return _var; }
            set { _var = value; }
        }

        public string dst
        {
            get { return _dst; }
            set { _dst = value; }
        }
    }
}
