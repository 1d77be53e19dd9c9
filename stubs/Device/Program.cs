// A stand-in for one CALRILIO device, since no device can be had here. It is not the device's
// firmware: it holds one device's state and answers the program's messages from it, over the
// multicast group (Unicode) and over TCP port 30131 (ASCII), as the program's parsers read them.
//
//   dotnet run --project stubs/Device -- --interface 127.0.0.1 [--group 239.192.20.20] [--port 8080]
//                                        [--tcpport 30131] [--name Door --serial 1000-2 ...]
//
// Every "--key value" sets the state entry of that key; the defaults below list them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace CALRILIO.Stubs
{
    public static class DeviceStandIn
    {
        static readonly Dictionary<string, string> STATE = new Dictionary<string, string>
        {
            { "group", "239.192.20.20" }, { "port", "8080" }, { "interface", "127.0.0.1" }, { "tcpport", "30131" },
            { "phy", "0011223344AA" }, { "serial", "1000-2" }, { "prodid", "7" }, { "type", "VRCNX-A Network Controller" },
            { "info", "stand-in" }, { "name", "Stand-in" }, { "location", "Lab" }, { "kernel", "v7.53" }, { "board", "VBB" },
            { "password", Encoding.ASCII.GetString(Globals.EncryptionHandler("SECAdmin1")) }, { "encrypted", "YES" },
            { "hostname", "standin" }, { "ipcfg", "static" }, { "ip", "10.0.0.50" }, { "netmask", "255.255.255.0" }, { "gateway", "10.0.0.1" },
            { "dnsauto", "False" }, { "searchpath", "local" }, { "dns1", "10.0.0.1" }, { "dns2", "" }, { "dns3", "" },
            { "svrmeth", "1" }, { "svrfqdn", "" }, { "svrip", "10.0.0.10" }, { "svrport", "3001" },
            { "tzid", "16" }, { "tzdesc", "(UTC-05:00) Eastern Time (US and Canada), Indiana (East), Haiti, Turks and Caicos" }, { "tzvar", "EST5EDT,M3.2.0,M11.1.0" }, { "tzdst", "1" },
        };

        // Gateways: channel, number, comm, low, high; locks: channel, gateway, comm, lock, linking, maker
        static readonly List<string[]> GATEWAYS = new List<string[]> { new[] { "1", "1", "1", "1", "4" }, new[] { "2", "3", "1", "1", "2" } };
        static readonly List<string[]> LOCKS = new List<string[]>
        {
            new[] { "1", "1", "1", "1", "0", "?" }, new[] { "1", "1", "1", "2", "0", "?" }, new[] { "1", "1", "0", "3", "0", "?" },
            new[] { "1", "1", "1", "4", "0", "?" }, new[] { "2", "3", "1", "1", "0", "?" }, new[] { "2", "3", "1", "2", "0", "?" },
        };

        // The device's clock runs this far from UTC plus its time zone's standard offset
        static TimeSpan CLOCK_ADJUST = TimeSpan.Zero;
        static readonly object LOCK = new object();

        public static void Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2) STATE[args[i].TrimStart('-')] = args[i + 1];

            new Thread(MulticastListener) { IsBackground = true }.Start();
            TcpListener server = new TcpListener(IPAddress.Any, int.Parse(STATE["tcpport"]));
            server.Start();
            Console.WriteLine("Device " + STATE["phy"] + " on group " + STATE["group"] + ":" + STATE["port"] + " (" + STATE["interface"] + ") and TCP " + STATE["tcpport"]);
            while (true)
            {
                TcpClient client = server.AcceptTcpClient();
                new Thread(() => TcpSession(client)) { IsBackground = true }.Start();
            }
        }

        static void MulticastListener()
        {
            IPAddress group = IPAddress.Parse(STATE["group"]), nic = IPAddress.Parse(STATE["interface"]);
            IPEndPoint groupEp = new IPEndPoint(group, int.Parse(STATE["port"]));
            UdpClient udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, groupEp.Port));
            udp.JoinMulticastGroup(group, nic);
            udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, nic.GetAddressBytes());
            udp.MulticastLoopback = true;
            while (true)
            {
                IPEndPoint from = null;
                string text = Encoding.Unicode.GetString(udp.Receive(ref from));
                string reply = Answer(Globals.DecryptionHandler(text));
                if (reply == null) continue;
                byte[] bytes = Encoding.Unicode.GetBytes(reply);
                udp.Send(bytes, bytes.Length, groupEp);
            }
        }

        static void TcpSession(TcpClient client)
        {
            client.NoDelay = true;
            NetworkStream stream = client.GetStream();
            byte[] buffer = new byte[16384];
            int read;
            try
            {
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (string msg in SplitMessages(Encoding.ASCII.GetString(buffer, 0, read)))
                    {
                        string reply = Answer(msg);
                        if (reply == null) continue;
                        byte[] bytes = Encoding.ASCII.GetBytes(reply);
                        stream.Write(bytes, 0, bytes.Length);
                        Thread.Sleep(50);   // one reply per read on the program's side
                    }
                }
            }
            catch (IOException) { }
            client.Close();
        }

        /// <summary>
        /// Back-to-back writes can arrive in one read: plain messages end after their closing tag,
        /// ciphers at the first length that decrypts to a whole message.
        /// </summary>
        public static IEnumerable<string> SplitMessages(string text)
        {
            while (text.Length > 0)
            {
                int end = text.Length;
                if (text.StartsWith("<"))
                {
                    int close = text.IndexOf("</MCAST-MSG>", StringComparison.Ordinal);
                    if (close > 0) end = close + "</MCAST-MSG>".Length;
                    yield return text.Substring(0, end);
                }
                else
                {
                    string plain = text;
                    for (int n = 4; n <= text.Length; n += 4)
                    {
                        string candidate = Globals.DecryptionHandler(text.Substring(0, n));
                        if (candidate.TrimEnd().EndsWith("</MCAST-MSG>")) { end = n; plain = candidate; break; }
                    }
                    yield return plain;
                }
                text = text.Substring(end);
            }
        }

        static string Data(XElement data, params string[] path)
        {
            XElement e = data;
            foreach (string name in path) e = e?.Descendants(name).FirstOrDefault();
            return e == null ? "" : e.Value.Trim();
        }

        /// <summary>
        /// The reply to one message, built from the state; null for what is not a query or set
        /// command to this device.
        /// </summary>
        public static string Answer(string msg)
        {
            XElement root;
            try { root = XElement.Parse(msg); } catch { return null; }
            string cmd = Data(root, "CMD"), flag = Data(root, "FLAG"), dest = Data(root, "DEST", "PHY"), tns = Data(root, "TNS");
            XElement data = root.Element("DATA") ?? new XElement("DATA");
            if (dest != STATE["phy"] && dest != "FFFFFFFFFFFF") return null;
            if (cmd == "9") cmd = "09";

            lock (LOCK)
            {
                if (flag == "Q") return Reply(cmd, "R", tns, Query(cmd));
                if (flag == "S" && Set(cmd, data)) return Reply(cmd, "r", tns, new XElement("CMD-RESULT", "OK"));
            }
            return null;
        }

        static object Query(string cmd)
        {
            switch (cmd)
            {
                case "01":
                    return new object[] {
                        new XElement("DEVICE", new XElement("PROD-ID", STATE["prodid"]), new XElement("PROD-TYPE", STATE["type"]), new XElement("PROD-INFO", STATE["info"]),
                            new XElement("LOG-NAME", STATE["name"]), new XElement("SERIAL", STATE["serial"])),
                        new XElement("LOCATION", STATE["location"]), new XElement("TIMEZONE", STATE["tzdesc"]), new XElement("IPADDR", STATE["ip"]),
                        ServerConnection(), new XElement("KERN", STATE["kernel"]) };
                case "02":
                    return new XElement("NETCFG", new XElement("HOSTNAME", STATE["hostname"]), new XElement("IPADDR", STATE["ip"]), new XElement("IPCFGSRC", STATE["ipcfg"]),
                        new XElement("NETMASK", STATE["netmask"]), new XElement("GATEWAY", STATE["gateway"]),
                        new XElement("DNS", new XElement("AUTO", STATE["dnsauto"]), new XElement("SRCHPATH", STATE["searchpath"]),
                            new XElement("SVR01", STATE["dns1"]), new XElement("SVR02", STATE["dns2"]), new XElement("SVR03", STATE["dns3"])));
                case "04":
                    return ServerConnection();
                case "09":
                    // Device form: 24-hour clock, months from 00, years from 1900
                    DateTime now = DateTime.UtcNow + StandardOffset(STATE["tzvar"]) + CLOCK_ADJUST;
                    return new object[] {
                        new XElement("LOCAL-TIME", new XElement("SEC", now.Second.ToString("00")), new XElement("MIN", now.Minute.ToString("00")),
                            new XElement("HOUR", now.Hour.ToString("00")), new XElement("MDAY", now.Day), new XElement("MON", (now.Month - 1).ToString("00")),
                            new XElement("YEAR", now.Year - 1900), new XElement("WDAY", (int)now.DayOfWeek), new XElement("YDAY", now.DayOfYear - 1), new XElement("ISDST", STATE["tzdst"])),
                        new XElement("TIMEZONE", new XElement("TZ-ID", STATE["tzid"]), new XElement("TZ-DESC", STATE["tzdesc"]), new XElement("TZ-NAME", ZoneName(STATE["tzvar"])),
                            new XElement("TZ-VAR", STATE["tzvar"] + "\n"), new XElement("TZ-DST-AA", STATE["tzdst"])) };
                case "11":
                    return new object[] { new XElement("BOARDTYPE", STATE["board"]), new XElement("NPIM", GATEWAYS.Count),
                        new XElement("PIMS", GATEWAYS.Select((g, i) => new XElement("P" + i, string.Join(".", g)))) };
                case "12":
                    return new object[] { new XElement("COUNT", LOCKS.Count), new XElement("WAPMS", string.Join("|", LOCKS.Select(l => string.Join(".", l)))) };
            }
            return null;
        }

        static XElement ServerConnection()
        {
            return new XElement("SVRCONN", new XElement("METH", STATE["svrmeth"]), new XElement("URL", ""), new XElement("FQDN", STATE["svrfqdn"]),
                new XElement("IPADDR", STATE["svrip"]), new XElement("PORT", STATE["svrport"]));
        }

        static bool Set(string cmd, XElement data)
        {
            switch (cmd)
            {
                case "10":
                    STATE["name"] = Data(data, "LOG-NAME");
                    STATE["location"] = Data(data, "LOCATION");
                    return true;
                case "02":
                    foreach (var pair in new[] { ("hostname", "HOSTNAME"), ("ipcfg", "IPCFGSRC"), ("ip", "IPADDR"), ("netmask", "NETMASK"), ("gateway", "GATEWAY"),
                        ("dnsauto", "AUTO"), ("searchpath", "SRCHPATH"), ("dns1", "SVR01"), ("dns2", "SVR02"), ("dns3", "SVR03") })
                        STATE[pair.Item1] = Data(data, pair.Item2);
                    return true;
                case "04":
                    STATE["svrmeth"] = Data(data, "METH");
                    if (STATE["svrmeth"] == "1") { STATE["svrip"] = Data(data, "IPADDR"); STATE["svrfqdn"] = ""; }
                    else { STATE["svrfqdn"] = Data(data, "FQDN"); STATE["svrip"] = ""; }
                    STATE["svrport"] = Data(data, "PORT");
                    return true;
                case "09":
                    DateTime local = DateTime.UtcNow + StandardOffset(STATE["tzvar"]) + CLOCK_ADJUST;
                    STATE["tzid"] = Data(data, "TZ-ID");
                    STATE["tzdesc"] = Data(data, "TZ-DESC");
                    STATE["tzvar"] = Data(data, "TZ-VAR");
                    STATE["tzdst"] = Data(data, "TZ-DST-AA");
                    if (Data(data, "TZ-ONLY") == "1")
                        // The wall clock follows the new zone
                        CLOCK_ADJUST = local - (DateTime.UtcNow + StandardOffset(STATE["tzvar"]));
                    else
                    {
                        // Set form: 24-hour clock, months from 1, full years
                        DateTime set = new DateTime(int.Parse(Data(data, "YEAR")), int.Parse(Data(data, "MON")), int.Parse(Data(data, "MDAY")),
                            int.Parse(Data(data, "HOUR")), int.Parse(Data(data, "MIN")), int.Parse(Data(data, "SEC")));
                        CLOCK_ADJUST = set - (DateTime.UtcNow + StandardOffset(STATE["tzvar"]));
                    }
                    return true;
                case "03":
                    STATE["password"] = Encoding.ASCII.GetString(Globals.EncryptionHandler(Data(data, "RAW-PWD")));
                    return true;
                case "12":
                case "13":
                    // 12 puts the lock into linking mode, 13 takes it out
                    foreach (string[] l in LOCKS.Where(l => l[0] == Data(data, "CHANNEL") && l[1] == Data(data, "PIM") && l[3] == Data(data, "WAPM")))
                        l[4] = cmd == "12" ? "1" : "0";
                    return true;
            }
            return false;
        }

        static string Reply(string cmd, string flag, string tns, object data)
        {
            XElement msg = new XElement("MCAST-MSG",
                new XElement("HEADER",
                    new XElement("MSGTYPE", new XElement("CMD", cmd), new XElement("FLAG", flag),
                        new XElement("ENCRYPTION", STATE["encrypted"] == "NO" ? "NO" : STATE["password"]), new XElement("BOARD", STATE["board"])),
                    new XElement("SOURCE", new XElement("LOG", "Dev"), new XElement("PHY", STATE["phy"])),
                    new XElement("DEST", new XElement("LOG", "Svr"), new XElement("PHY", "000000000000")),
                    new XElement("TNS", tns), new XElement("TICKET", "000000")),
                new XElement("DATA", data));
            return "<?xml version=\"1.0\"?>" + msg.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The standard offset of a POSIX TZ variable: "EST5EDT" is UTC-5, "IST-5:30" UTC+5:30.
        /// </summary>
        public static TimeSpan StandardOffset(string tzVar)
        {
            int i = tzVar.StartsWith("<") ? tzVar.IndexOf('>') + 1 : tzVar.TakeWhile(char.IsLetter).Count();
            int sign = 1;
            if (i < tzVar.Length && (tzVar[i] == '+' || tzVar[i] == '-')) { sign = tzVar[i] == '-' ? 1 : -1; i++; }
            else sign = -1;
            string[] parts = new string(tzVar.Skip(i).TakeWhile(c => char.IsDigit(c) || c == ':').ToArray()).Split(':');
            TimeSpan offset = TimeSpan.FromHours(int.Parse(parts[0])) + (parts.Length > 1 ? TimeSpan.FromMinutes(int.Parse(parts[1])) : TimeSpan.Zero);
            return sign > 0 ? offset : -offset;
        }

        static string ZoneName(string tzVar)
        {
            return tzVar.StartsWith("<") ? tzVar.Substring(1, tzVar.IndexOf('>') - 1) : new string(tzVar.TakeWhile(char.IsLetter).ToArray());
        }
    }
}
