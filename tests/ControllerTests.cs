/*
 * Tests the DrariVik.EldaVel controllers by playing their peers on the loopback address: devices
 * that send caller-ID datagrams or TCP frames, and CTI servers that the controllers connect to,
 * register with and receive from. Controller events feed three lists shared under _sync, and the
 * assertions read those lists through Locked, so a check never sees a half-finished Add from a
 * controller thread. Server-side tests first call StartServer, so the port handed to each
 * controller is the one read back from PlainCIDGlobalArgs.CTIServerPort. Most tests release their
 * controllers through the collection's Clear in a finally block, which frees the ports for the
 * tests that follow.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DrariVik.EldaVel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test plays the device or server on 127.0.0.1.
    /// </summary>
    public class ControllerTests
    {
        /// <summary>
        /// Filled from the controllers' threads by OnMessage, OnLog and OnError; xUnit builds a new
        /// instance for each test, so every test starts with empty lists.
        /// </summary>
        private readonly List<string> _messages = new List<string>();
        private readonly List<string> _logs = new List<string>();
        private readonly List<string> _errors = new List<string>();

        /// <summary>
        /// One lock covers all three lists, so a condition that reads more than one of them still
        /// sees a single consistent moment.
        /// </summary>
        private readonly object _sync = new object();

        private void OnMessage(object sender, MessageThrowArgs e) { lock (_sync) _messages.Add(e.Message); }
        private void OnLog(object sender, SocketLogEventArgs e) { lock (_sync) _logs.Add(e.Message); }
        private void OnError(object sender, ErrorLogEventArgs e) { lock (_sync) _errors.Add(e.Message); }

        /// <summary>
        /// A condition on the lists, read under the lock that the controllers' threads add under:
        /// List.Add counts an item before it stores it.
        /// </summary>
        private Func<bool> Locked(Func<bool> condition)
        {
            // The condition runs inside the lock each time WaitUntil or SendUntil polls it, not
            // once when it is built.
            return () => { lock (_sync) return condition(); };
        }

        /// <summary>
        /// Sends one datagram from a fresh socket and waits for no reply, so a datagram that is
        /// lost before the controller binds is only made up for by the SendUntil retries in the
        /// callers.
        /// </summary>
        private static void SendUdp(int port, string text)
        {
            using (UdpClient client = new UdpClient())
            {
                byte[] data = Encoding.ASCII.GetBytes(text);
                client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, port));
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the connection is refused, so WaitUntil and
        /// SendUntil can retry until the controller listens; leaving the using block closes the
        /// connection, which the controller sees as the end of the stream.
        /// </summary>
        private static bool SendTcp(int port, string text)
        {
            using (TcpClient device = new TcpClient())
            {
                try
                {
                    device.Connect(IPAddress.Loopback, port);
                    byte[] data = Encoding.ASCII.GetBytes(text);
                    device.GetStream().Write(data, 0, data.Length);
                    return true;
                }
                catch (SocketException)
                {
                    // Not listening yet.
                    return false;
                }
            }
        }

        /// <summary>
        /// Binds the port alone: Mono sets SO_REUSEADDR on every socket, which lets UDP ports be shared.
        /// </summary>
        private static Socket BindAlone(SocketType type, ProtocolType protocol, int port)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, type, protocol);
            // With ReuseAddress cleared, Bind throws while any other socket holds the port;
            // CanBind and the taken-port test depend on that.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
            socket.Bind(new IPEndPoint(IPAddress.Any, port));
            return socket;
        }

        /// <summary>
        /// True only when nothing holds the port right now; the probing socket is closed at once,
        /// so the check itself does not keep the port.
        /// </summary>
        private static bool CanBind(SocketType type, ProtocolType protocol, int port)
        {
            try
            {
                BindAlone(type, protocol, port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// TCP may hand a packet over in pieces, so this loops until length bytes are in. A count
        /// of 0 means the peer closed early and fails the test instead of looping forever, and the
        /// 10-second ReceiveTimeout set in Accept makes a missing packet throw.
        /// </summary>
        private static byte[] Read(Socket socket, int length)
        {
            byte[] data = new byte[length];
            for (int read = 0; read < length;)
            {
                int count = socket.Receive(data, read, length - read, SocketFlags.None);
                Assert.NotEqual(0, count);
                read += count;
            }
            return data;
        }

        private static Socket Accept(TcpListener server)
        {
            // Waits for a pending connection first, so AcceptSocket never blocks the test when the
            // controller did not connect.
            Assert.True(TestSupport.WaitUntil(server.Pending));
            Socket link = server.AcceptSocket();
            link.ReceiveTimeout = 10000;
            return link;
        }

        private static TcpListener Listen()
        {
            // Port 0 lets the system choose a free port; Port reads the chosen number back.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            return server;
        }

        private static string Port(TcpListener server)
        {
            return ((IPEndPoint)server.LocalEndpoint).Port.ToString();
        }

        private static TcpListener StartServer(string serverType)
        {
            TcpListener server = Listen();
            // The fourth argument becomes CTIServerPort[0]; "C001" and "L7" turn up again in the
            // registration lines, and "agent" and "pw" in the TeniaSP login packet.
            PlainCIDGlobalArgs.SetCTIInformation("C001", serverType, "127.0.0.1", Port(server), "L7", "agent", "pw");
            return server;
        }

        private static string Text(byte[] data, int index, int length)
        {
            // Fixed-width fields are padded with zero bytes, so "agent" in its 17-byte field
            // compares equal only after TrimEnd.
            return Encoding.ASCII.GetString(data, index, length).TrimEnd('\0');
        }

        [Fact]
        public void LanFrameRaisesCallerIDWithTheDevicesPortNo()
        {
            // Device "101" is registered with PortNo 3; the event's PortNo must come from this
            // list, since the frame itself holds no port.
            int port = TestSupport.FreeUdpPort();
            DeviceStatusCollection devices = new DeviceStatusCollection();
            DeviceStatus device = new DeviceStatus();
            device.DeviceID = "101";
            device.PortNo = 3;
            devices.Add(device);
            List<CallerIDArgs> calls = new List<CallerIDArgs>();
            CIDLanControllerCollection controllers = new CIDLanControllerCollection();
            controllers.Add(new CIDLanController(devices, port.ToString()));
            controllers[0].CallerIDEvent += (sender, e) => { lock (_sync) calls.Add(e); };
            controllers[0].LogEvent += OnLog;
            try
            {
                // The frame is STX, P{device}, C{number}, ETX. It is resent until the receive
                // thread is up and an event arrives, then checked field by field: device 101,
                // number 0101234567, port 3.
                Assert.True(TestSupport.SendUntil(() => SendUdp(port, "\u0002P{101}C{0101234567}\u0003"), Locked(() => calls.Count > 0)));
                Assert.Equal("101", calls[0].DeviceID);
                Assert.Equal("0101234567", calls[0].CallerID);
                Assert.Equal(3, calls[0].PortNo);

                // A device missing from the list raises no CallerIDEvent, but the frame still
                // reaches the log; waiting for the log entry makes the absence check meaningful.
                SendUdp(port, "\u0002P{999}C{0109999999}\u0003");
                Assert.True(TestSupport.WaitUntil(Locked(() => _logs.Exists(log => log.Contains("P{999}")))));
                Assert.DoesNotContain(calls, call => call.DeviceID == "999");
            }
            finally
            {
                controllers.Clear();
            }

            // The port is parsed on the receive thread, which may report before a handler can be
            // attached: a few tries.
            for (int attempt = 0; attempt < 5 && _errors.Count == 0; attempt++)
            {
                // "port" is not a number, so parsing fails on the receive thread and is reported
                // through ErrorLogEvent, if the handler is attached in time.
                CIDLanController badPort = new CIDLanController(devices, "port");
                badPort.ErrorLogEvent += OnError;
                // The result is not used: the loop condition checks _errors again, and the
                // controller is disposed whether or not the error arrived.
                TestSupport.WaitUntil(Locked(() => _errors.Count > 0), 2000);
                badPort.Dispose();
            }
            Assert.NotEmpty(_errors);
        }

        [Fact]
        public void SktConnectionRaisesTheNumberInPlainCIDForm()
        {
            int port = TestSupport.FreeTcpPort();
            CIDSKTControllerCollection controllers = new CIDSKTControllerCollection();
            controllers.Add(new CIDSKTController(port.ToString()));
            controllers[0].MessageThrowEvent += OnMessage;
            try
            {
                // The frame is 0x01, 0x02 and then ten digits; the message that comes out has the
                // form PlainCID,0,0, seventeen digits, CID and then the number.
                Assert.True(TestSupport.SendUntil(() => SendTcp(port, "\u0001\u00020101234567"), Locked(() => _messages.Count > 0)));
                Assert.Matches(@"^PlainCID,0,0,\d{17},CID,0101234567$", _messages[0]);

                // A connection reset before it sends leaves the gate serving the next one, and
                // each connection is closed once read.
                using (Socket reset = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    reset.Connect(IPAddress.Loopback, port);
                    // Linger on with a zero timeout makes the close at the end of the using block
                    // send a reset instead of an orderly shutdown.
                    reset.LingerState = new LingerOption(true, 0);
                }
                using (TcpClient device = new TcpClient())
                {
                    device.Connect(IPAddress.Loopback, port);
                    device.ReceiveTimeout = 10000;
                    // 12 bytes: the two control characters plus the ten digits.
                    device.GetStream().Write(Encoding.ASCII.GetBytes("\u0001\u00020109876543"), 0, 12);
                    // Read returns 0 only when the controller closes the connection after reading
                    // the frame; the 10-second timeout turns a connection left open into a
                    // failure.
                    Assert.Equal(0, device.GetStream().Read(new byte[16], 0, 16));
                }
                // Exactly two: the reset connection added no message, and the second number came
                // through.
                Assert.True(TestSupport.WaitUntil(Locked(() => _messages.Count == 2)));
                Assert.EndsWith(",CID,0109876543", _messages[1]);
            }
            finally
            {
                controllers.Clear();
            }
        }

        [Fact]
        public void SvrUdpRaisesEachDatagramAndTakesPortPlusOneWhenThePortIsTaken()
        {
            int port = TestSupport.FreeUdpPort();
            CIDSVRUDPControllerCollection controllers = new CIDSVRUDPControllerCollection();
            // Holds the port alone, so the controller is expected to fall back to port+1; the
            // datagram is sent there and its text must come out unchanged.
            using (Socket taken = BindAlone(SocketType.Dgram, ProtocolType.Udp, port))
            {
                controllers.Add(new CIDSVRController_UDP(port.ToString()));
                controllers[0].MessageThrowEvent += OnMessage;
                try
                {
                    Assert.True(TestSupport.SendUntil(() => SendUdp(port + 1, "{\"CallerID\":\"0101234567\"}"), Locked(() => _messages.Count > 0)));
                    Assert.Equal("{\"CallerID\":\"0101234567\"}", _messages[0]);
                }
                finally
                {
                    controllers.Clear();
                }
            }
        }

        [Fact]
        public void CollectionClearFreesEveryListeningPort()
        {
            int lanPort = TestSupport.FreeUdpPort();
            int udpPort = TestSupport.FreeUdpPort();
            int sktPort = TestSupport.FreeTcpPort();
            DeviceStatusCollection devices = new DeviceStatusCollection();
            CIDLanControllerCollection lan = new CIDLanControllerCollection();
            lan.Add(new CIDLanController(devices, lanPort.ToString()));
            lan[0].LogEvent += OnLog;
            CIDSVRUDPControllerCollection udp = new CIDSVRUDPControllerCollection();
            udp.Add(new CIDSVRController_UDP(udpPort.ToString()));
            udp[0].MessageThrowEvent += OnMessage;
            CIDSKTControllerCollection skt = new CIDSKTControllerCollection();
            skt.Add(new CIDSKTController(sktPort.ToString()));
            // Listening before Clear, so that Clear has a port to free.
            Assert.True(TestSupport.SendUntil(() => SendUdp(lanPort, "ping"), Locked(() => _logs.Count > 0)));
            Assert.True(TestSupport.SendUntil(() => SendUdp(udpPort, "ping"), Locked(() => _messages.Count > 0)));
            // An empty send only checks that the TCP connect succeeds.
            Assert.True(TestSupport.WaitUntil(() => SendTcp(sktPort, "")));
            // Shows the LAN port is held before Clear, so a successful bind afterwards can be put
            // down to Clear.
            Assert.False(CanBind(SocketType.Dgram, ProtocolType.Udp, lanPort));

            lan.Clear();
            udp.Clear();
            skt.Clear();

            // Polls, since a port need not be free at the very moment Clear returns.
            Assert.True(TestSupport.WaitUntil(() => CanBind(SocketType.Dgram, ProtocolType.Udp, lanPort)));
            Assert.True(TestSupport.WaitUntil(() => CanBind(SocketType.Dgram, ProtocolType.Udp, udpPort)));
            Assert.True(TestSupport.WaitUntil(() => CanBind(SocketType.Stream, ProtocolType.Tcp, sktPort)));
        }

        [Fact]
        public void SvrTcpRegistersRaisesBracedMessagesAndReconnects()
        {
            CIDSVRTCPControllerCollection controllers = new CIDSVRTCPControllerCollection();
            // The registration line depends on the server type: "weltetec,C001" for DrariVik_TCP,
            // and "OFFICECRM,C001,L7" for PlainMAN_TCP, which adds the "L7" value.
            ServerLink(CTIServerType.DrariVik_TCP, "weltetec,C001", port =>
            {
                controllers.Add(new CIDSVRController_TCP(port));
                controllers[0].MessageThrowEvent += OnMessage;
            }, () => controllers[0].ReConnect(), controllers.Clear);
        }

        [Fact]
        public void ManTcpRegistersRaisesBracedMessagesAndReconnects()
        {
            CIDMANTCPControllerCollection controllers = new CIDMANTCPControllerCollection();
            ServerLink(CTIServerType.PlainMAN_TCP, "OFFICECRM,C001,L7", port =>
            {
                controllers.Add(new CIDMANController_TCP(port));
                controllers[0].MessageThrowEvent += OnMessage;
            }, () => controllers[0].ReConnect(), controllers.Clear);
        }

        /// <summary>
        /// Runs the same script for both TCP server controllers: accept the link and check the
        /// registration line, check that only text inside braces is raised, check messages that are
        /// joined or split across reads, force a reconnect and check the new registration, then
        /// check that clear closes the link.
        /// </summary>
        private void ServerLink(CTIServerType serverType, string registration, Action<string> start, Action reConnect, Action clear)
        {
            TcpListener server = StartServer(serverType.ToString());
            try
            {
                start(PlainCIDGlobalArgs.CTIServerPort[0]);
                using (Socket link = Accept(server))
                {
                    Assert.Equal(registration, Text(Read(link, registration.Length), 0, registration.Length));
                    // Text outside braces must be dropped; the pause keeps it out of the read that
                    // carries the next message, so it is tested on its own.
                    link.Send(Encoding.ASCII.GetBytes("not in braces"));
                    Thread.Sleep(300);
                    link.Send(Encoding.ASCII.GetBytes("{\"CallerID\":\"0101234567\"}"));
                    Assert.True(TestSupport.WaitUntil(Locked(() => _messages.Count > 0)));
                    // Comparing the whole list shows "not in braces" raised nothing.
                    Assert.Equal(new[] { "{\"CallerID\":\"0101234567\"}" }, _messages);

                    // Two messages in one read, the second split across reads.
                    link.Send(Encoding.ASCII.GetBytes("{\"CallerID\":\"0101112222\"}{\"CallerID\":"));
                    Thread.Sleep(300);
                    link.Send(Encoding.ASCII.GetBytes("\"0103334444\"}"));
                    Assert.True(TestSupport.WaitUntil(Locked(() => _messages.Count == 3)));
                    Assert.Equal("{\"CallerID\":\"0101112222\"}", _messages[1]);
                    Assert.Equal("{\"CallerID\":\"0103334444\"}", _messages[2]);
                }

                // ReConnect is called on each poll until the listener sees a new connection
                // waiting.
                Assert.True(TestSupport.WaitUntil(() => { reConnect(); return server.Pending(); }));
                using (Socket link = Accept(server))
                {
                    Assert.Equal(registration, Text(Read(link, registration.Length), 0, registration.Length));
                    clear();
                    // Receive returns 0 only after the controller's side has closed the link,
                    // which shows clear closes the socket instead of leaving it open.
                    Assert.Equal(0, link.Receive(new byte[16]));
                }
            }
            finally
            {
                // Also runs when an assertion failed above; after a passing run it is a second
                // call to clear.
                clear();
                server.Stop();
            }
        }

        /// <summary>
        /// Builds a 546-byte packet: "TNP" at 0, the 4-character kind at 4, "000" at 9, the length
        /// "000546" at 13, the line number at 20, the status byte at 28, the first payload at 32
        /// and the second at 289; all other bytes stay zero.
        /// </summary>
        private static byte[] TeniaPacket(string kind, string lineNo, byte status, string payload, string payload2)
        {
            byte[] packet = new byte[546];
            Encoding.ASCII.GetBytes("TNP").CopyTo(packet, 0);
            Encoding.ASCII.GetBytes(kind).CopyTo(packet, 4);
            Encoding.ASCII.GetBytes("000").CopyTo(packet, 9);
            Encoding.ASCII.GetBytes("000546").CopyTo(packet, 13);
            Encoding.ASCII.GetBytes(lineNo).CopyTo(packet, 20);
            packet[28] = status;
            Encoding.ASCII.GetBytes(payload).CopyTo(packet, 32);
            Encoding.ASCII.GetBytes(payload2).CopyTo(packet, 289);
            return packet;
        }

        [Fact]
        public void TeniaSPLogsInPopsScreensAndDials()
        {
            TcpListener server = StartServer("TeniaSP_TCP");
            CIDTnSPControllerCollection controllers = new CIDTnSPControllerCollection();
            try
            {
                // A controller made with an empty port cannot dial, so MakeCall returns false.
                Assert.False(new CIDTnSPController_TCP("").MakeCall("0212345678"));
                controllers.Add(new CIDTnSPController_TCP(PlainCIDGlobalArgs.CTIServerPort[0]));
                controllers[0].MessageThrowEvent += OnMessage;
                controllers[0].ErrorLogEvent += OnError;
                using (Socket link = Accept(server))
                {
                    // The login is 49 bytes: kind 1901, length field "000049", the agent name in
                    // 17 bytes at 20 and the password in 12 bytes at 37.
                    byte[] login = Read(link, 49);
                    Assert.Equal("TNP", Text(login, 0, 3));
                    Assert.Equal("1901", Text(login, 4, 4));
                    Assert.Equal("000049", Text(login, 13, 6));
                    Assert.Equal("agent", Text(login, 20, 17));
                    Assert.Equal("pw", Text(login, 37, 12));

                    // Kind 1961 with status 1 raises a message: CallID "CONN1" comes from the
                    // first '^' field of the first payload and CallerID from the last field of the
                    // second, and line "A123" yields ToNo "A123", SystemNo "1" and PortNo "23".
                    link.Send(TeniaPacket("1961", "A123", 1, "CONN1^CALL1^data", "N^IVR^VIP^CUST01^Name^0101234567"));
                    Assert.True(TestSupport.WaitUntil(Locked(() => _messages.Count == 1)));
                    Assert.Contains("\"CallID\" : \"CONN1\"", _messages[0]);
                    Assert.Contains("\"SystemNo\" : \"1\"", _messages[0]);
                    Assert.Contains("\"PortNo\" : \"23\"", _messages[0]);
                    Assert.Contains("\"CallerID\" : \"0101234567\"", _messages[0]);
                    Assert.Contains("\"ToNo\" : \"A123\"", _messages[0]);
                    // With an empty first payload, CallID becomes seventeen digits followed by
                    // "123", the line number's digits.
                    link.Send(TeniaPacket("1961", "A123", 1, "", "N^IVR^VIP^CUST01^Name^0101234567"));
                    Assert.True(TestSupport.WaitUntil(Locked(() => _messages.Count == 2)));
                    Assert.Matches("\"CallID\" : \"\\d{17}123\"", _messages[1]);
                    // Line "A12" is too short for both parts, so SystemNo is "0", PortNo "00" and
                    // the CallID suffix "000".
                    link.Send(TeniaPacket("1961", "A12", 1, "", "N^IVR^VIP^CUST01^Name^0101234567"));
                    Assert.True(TestSupport.WaitUntil(Locked(() => _messages.Count == 3)));
                    Assert.Matches("\"CallID\" : \"\\d{17}000\",\"SystemNo\" : \"0\",\"PortNo\" : \"00\"", _messages[2]);

                    // Kind 1951 with status 0 is a failed login: the third '^' field, "bad
                    // password", reaches ErrorLogEvent.
                    link.Send(TeniaPacket("1951", "A123", 0, "x^y^bad password", ""));
                    Assert.True(TestSupport.WaitUntil(Locked(() => _errors.Exists(error => error.Contains("bad password")))));

                    // A frame split across reads, and the next one joined to its tail.
                    byte[] frames = new byte[2 * 546];
                    TeniaPacket("1961", "A124", 1, "CONN2^CALL2^data", "N^IVR^VIP^CUST02^Name^0102222333").CopyTo(frames, 0);
                    TeniaPacket("1961", "A125", 1, "CONN3^CALL3^data", "N^IVR^VIP^CUST03^Name^0103333444").CopyTo(frames, 546);
                    // 300 bytes is less than one frame; the second send brings the remaining 246
                    // bytes of frame one plus the whole of frame two, 792 bytes in all.
                    link.Send(frames, 300, SocketFlags.None);
                    Thread.Sleep(300);
                    link.Send(frames, 300, frames.Length - 300, SocketFlags.None);
                    Assert.True(TestSupport.WaitUntil(Locked(() => _messages.Count == 5)));
                    Assert.Contains("\"CallID\" : \"CONN2\",\"SystemNo\" : \"1\",\"PortNo\" : \"24\",\"CallerID\" : \"0102222333\"", _messages[3]);
                    Assert.Contains("\"CallID\" : \"CONN3\",\"SystemNo\" : \"1\",\"PortNo\" : \"25\",\"CallerID\" : \"0103333444\"", _messages[4]);

                    Assert.True(controllers[0].MakeCall("0212345678"));
                    // The dial packet is 42 bytes: kind 1903, length field "000042", and the
                    // number in 22 bytes at 20.
                    byte[] dial = Read(link, 42);
                    Assert.Equal("1903", Text(dial, 4, 4));
                    Assert.Equal("000042", Text(dial, 13, 6));
                    Assert.Equal("0212345678", Text(dial, 20, 22));

                }
            }
            finally
            {
                controllers.Clear();
                server.Stop();
            }
        }

        [Fact]
        public void TeniaSPWithoutAPortStaysIdleOnReConnectAfterAMinute()
        {
            // A link counts as silent after a minute; with no port there is no socket to look at.
            CIDTnSPController_TCP controller = new CIDTnSPController_TCP("");
            Thread.Sleep(TimeSpan.FromSeconds(61));
            controller.ReConnect();
            Assert.False(controller.MakeCall("0212345678"));
        }

        [Fact]
        public void MonitorRunsATeniaSPLinkPerPortAndLogsEachOutAtTheEndOfInput()
        {
            // Many links: each Dispose races the receive thread it wakes, which must not end the
            // process by touching the closed socket.
            TcpListener[] servers = new TcpListener[30];
            for (int i = 0; i < servers.Length; i++)
            {
                servers[i] = Listen();
            }
            PlainCIDGlobalArgs.SetCTIInformation("C001", "TeniaSP_TCP", "127.0.0.1", Port(servers[0]), "L7", "agent", "pw");
            // One port for each server, in order, so the monitor opens one link per port.
            PlainCIDGlobalArgs.CTIServerPort = Array.ConvertAll(servers, Port);
            try
            {
                using (ChildProcess monitor = new ChildProcess("CIDMonitor.exe", ""))
                {
                    // Accepts in the order of servers, each waiting for its own pending
                    // connection; every link must then send its 1901 login.
                    Socket[] links = Array.ConvertAll(servers, Accept);
                    foreach (Socket link in links)
                    {
                        Assert.Equal("1901", Text(Read(link, 49), 4, 4));
                    }
                    links[0].Send(TeniaPacket("1961", "A123", 1, "CONN1^CALL1^data", "N^IVR^VIP^CUST01^Name^0101234567"));
                    // The monitor writes the raised message to its output, which WaitFor searches.
                    Assert.True(monitor.WaitFor("\"CallerID\" : \"0101234567\""));

                    // A number on the monitor's input is dialled on every link: each one receives
                    // a 1903 packet.
                    monitor.Send("0212345678");
                    foreach (Socket link in links)
                    {
                        Assert.Equal("1903", Text(Read(link, 42), 4, 4));
                    }

                    // Clear disposes each controller while its receive thread waits in Receive.
                    monitor.EndInput();
                    foreach (Socket link in links)
                    {
                        // The end of input makes each link send a 37-byte kind 1902 packet before
                        // the monitor exits with code 0.
                        Assert.Equal("1902", Text(Read(link, 37), 4, 4));
                        link.Close();
                    }
                    Assert.Equal(0, monitor.ExitCode());
                }
            }
            finally
            {
                Array.ForEach(servers, server => server.Stop());
            }
        }
    }
}
