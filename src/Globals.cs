using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace CALRILIO
{
    //Comparable to include file in C - shared state of the main window and the device windows
    public static partial class Globals
    {
        public static string INSTALL_PATH, LOGFILENAME, LANGUAGE_SELECTION, COMM_TYPE, CMD_01_Q, MULTICAST_ADDRESS, DEFAULT_NIC, LOCALIPADDRESS;
        public static string SORT_TYPE = "DEVICE_TYPE";
        public const string DEFAULTSERVERIP = "192.168.1.100";
        public static int MULTICAST_PORT;
        public static IPAddress NETWORK_INTERFACE_IP, MCASTADDR;
        public static IPEndPoint SENDEREP, RECEIVEREP;
        public static Dictionary<int, string> LANGUAGE_TABLE = new Dictionary<int, string>();
        public static Queue<string> PACKETQUEUE = new Queue<string>();
        public static Queue<string> LOGQUEUE = new Queue<string>();
        public static List<string> AUTOREFRESHLIST = new List<string>();
        public static UdpClient UDPCLIENT = new UdpClient();
        public static TcpClient CLIENT;
        public static NetworkStream STREAM;

        // AES-128 key of the device messages
        private static readonly byte[] KEY = Encoding.ASCII.GetBytes("CALRILIO-AES-KEY");

        public static void LogTimestamp(string text)
        {
            LOGQUEUE.Enqueue(DateTime.Now.ToString("HH:mm:ss.fff") + "  " + text);
        }

        /// <summary>
        /// The 8-digit transaction number: 1 becomes "00000001".
        /// </summary>
        public static string UpdateTns(int tns)
        {
            return tns.ToString("D8");
        }

        private static ICryptoTransform Cipher(bool encrypt)
        {
            Aes aes = Aes.Create();
            aes.Key = KEY;
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            return encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
        }

        /// <summary>
        /// AES-128 ECB PKCS7; the bytes are the ASCII of the Base64 text of the cipher.
        /// </summary>
        public static byte[] EncryptionHandler(string msg)
        {
            byte[] plain = Encoding.UTF8.GetBytes(msg);
            byte[] cipher = Cipher(true).TransformFinalBlock(plain, 0, plain.Length);
            return Encoding.ASCII.GetBytes(Convert.ToBase64String(cipher));
        }

        /// <summary>
        /// Text that is not such cipher (plain XML replies, the handshake) comes back unchanged.
        /// </summary>
        public static string DecryptionHandler(string msg)
        {
            try
            {
                byte[] cipher = Convert.FromBase64String(msg);
                return Encoding.UTF8.GetString(Cipher(false).TransformFinalBlock(cipher, 0, cipher.Length));
            }
            catch
            {
                return msg;
            }
        }

        /// <summary>
        /// The multicast send, in Unicode. Same encryption rule as DevCfgGlobals.SendMessage; text
        /// that is not XML (the loopback test) goes out unchanged. Failures are swallowed.
        /// </summary>
        public static void SendMessage(string msg)
        {
            try
            {
                string command = "N/A", flag = "N/A";
                bool isXml = true;
                try
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(msg)))
                    {
                        reader.ReadToFollowing("CMD");
                        try { command = reader.ReadElementContentAsString(); } catch { command = "N/A"; };
                        reader.MoveToNextAttribute();
                        try { flag = reader.ReadElementContentAsString(); } catch { flag = "N/A"; };
                    }
                }
                catch { isXml = false; }

                //Encrypt SET and ACTION commands, and queries other than 01, 02, 04, 09 and 11
                if (isXml && !(flag == "Q" && (command == "01" || command == "02" || command == "04" || command == "09" || command == "11")))
                    msg = Encoding.Default.GetString(EncryptionHandler(msg));

                byte[] sendmsg = Encoding.Unicode.GetBytes(msg);
                UDPCLIENT.Send(sendmsg, sendmsg.Length, SENDEREP);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Thread of the direct-IP connection: queues each text the device sends. When the device
        /// closes the connection, ours is closed too, so CLIENT.Connected reads false.
        /// </summary>
        public static void ClientListener()
        {
            TcpClient client = CLIENT;
            NetworkStream stream = STREAM;
            byte[] buffer = new byte[6144];
            try
            {
                int byteRead;
                while ((byteRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                    ClientGlobals.PACKETQUEUE.Enqueue(Encoding.ASCII.GetString(buffer, 0, byteRead));
            }
            catch
            {

            }
            stream.Close();
            client.Close();
        }

        public static void CloseTcpSocket()
        {
            if (STREAM != null) STREAM.Close();
            if (CLIENT != null) CLIENT.Close();
        }
    }
}
