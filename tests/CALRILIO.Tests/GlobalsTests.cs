/*
 * Runs the static send and receive paths of Globals over loopback sockets. SendMessage is pointed
 * at a local UDP receiver through SENDEREP. ClientListener runs on its own thread against a TCP
 * pair that the test builds and then closes from the far end.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace CALRILIO.Tests
{
    // Globals is static: its tests share one collection so they do not run at the same time
    [Collection("Globals")]
    public class GlobalsTests
    {
        /// <summary>
        /// A 01 query, which SendMessage leaves unencrypted, so it should arrive unchanged.
        /// </summary>
        const string QUERY_01 = "<?xml version=\"1.0\"?><MCAST-MSG><HEADER><MSGTYPE><CMD>01</CMD><FLAG>Q</FLAG><ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY></SOURCE><DEST><LOG>Dev</LOG><PHY>FFFFFFFFFFFF</PHY></DEST><TNS>00000001</TNS><TICKET>000000</TICKET></HEADER><DATA></DATA></MCAST-MSG>";
        /// <summary>
        /// A 10 set, which SendMessage encrypts, so its element names should not appear in what is
        /// received.
        /// </summary>
        const string SET_10 = "<?xml version=\"1.0\"?><MCAST-MSG><HEADER><MSGTYPE><CMD>10</CMD><FLAG>S</FLAG><ENCRYPTION>YES</ENCRYPTION></MSGTYPE><SOURCE><LOG>Svr</LOG><PHY>000000000000</PHY></SOURCE><DEST><LOG>Dev</LOG><PHY>001122AABBCC</PHY></DEST><TNS>00000002</TNS><TICKET>000000</TICKET></HEADER><DATA><LOG-NAME>Door 1</LOG-NAME><LOCATION>Hall</LOCATION></DATA></MCAST-MSG>";

        /// <summary>
        /// Blocks until one datagram arrives, or throws when the 5-second receive timeout set by
        /// the caller runs out.
        /// </summary>
        private static string SendAndReceive(UdpClient receiver, string msg)
        {
            Globals.SendMessage(msg);
            IPEndPoint from = null;
            return Encoding.Unicode.GetString(receiver.Receive(ref from));
        }

        [Fact]
        public void SendMessage_SendsQueriesPlainSetCommandsEncryptedAndOtherTextUnchanged()
        {
            // Port 0 lets the system pick a free port. Its bound endpoint becomes SENDEREP, so
            // every send in this test lands on this receiver.
            using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                receiver.Client.ReceiveTimeout = 5000;
                Globals.SENDEREP = (IPEndPoint)receiver.Client.LocalEndPoint;

                Assert.Equal(QUERY_01, SendAndReceive(receiver, QUERY_01));

                string cipher = SendAndReceive(receiver, SET_10);
                Assert.DoesNotContain("LOG-NAME", cipher);
                // Decrypting the received text must give back the exact XML, which checks the
                // Base64 text's trip through Unicode sending.
                Assert.Equal(SET_10, Globals.DecryptionHandler(cipher));

                // Not XML, so XmlReader throws in SendMessage, isXml becomes false, and the text
                // is sent without encryption.
                string loopback = "127.0.0.1LOOPBACKTEST";
                Assert.Equal(loopback, SendAndReceive(receiver, loopback));
            }
        }

        [Fact]
        public void DecryptionHandler_LeavesPlainTextUnchanged()
        {
            Assert.Equal(QUERY_01, Globals.DecryptionHandler(QUERY_01));
            Assert.Equal("[Direct-IP Server]", Globals.DecryptionHandler("[Direct-IP Server]"));
        }

        [Fact]
        public void ClientListener_QueuesWhatThePeerSendsAndEndsWhenItCloses()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            Globals.CLIENT = new TcpClient();
            Globals.CLIENT.Connect(IPAddress.Loopback, ((IPEndPoint)server.LocalEndpoint).Port);
            Globals.STREAM = Globals.CLIENT.GetStream();
            TcpClient peer = server.AcceptTcpClient();
            // Only one peer is needed, so the listener stops once it is accepted.
            server.Stop();
            // The queue is static, so it is cleared of anything earlier tests left in it.
            ClientGlobals.PACKETQUEUE.Clear();

            Thread listener = new Thread(Globals.ClientListener) { IsBackground = true };
            listener.Start();
            byte[] reply = Encoding.ASCII.GetBytes("<MCAST-MSG>reply</MCAST-MSG>");
            peer.GetStream().Write(reply, 0, reply.Length);
            // Polls up to 100 times at 50 ms, about 5 seconds, because the listener thread fills
            // the queue on its own schedule.
            for (int i = 0; i < 100 && ClientGlobals.PACKETQUEUE.Count == 0; i++) Thread.Sleep(50);
            Assert.Equal("<MCAST-MSG>reply</MCAST-MSG>", ClientGlobals.PACKETQUEUE.Dequeue());

            // Closing the peer makes Read return 0. That ends the loop, and ClientListener then
            // closes CLIENT, which is why Connected reads false afterwards.
            peer.Close();
            Assert.True(listener.Join(5000));
            Assert.False(Globals.CLIENT.Connected);
        }
    }
}
