// Example: runs the caller-ID controllers that option.ini names, as a caller of this library would.
// Usage: mono CIDMonitor.exe set COMPANYID TYPE IP PORT LINENO COUNSELORID COUNSELORPW
//        mono CIDMonitor.exe [DEVICEID:PORTNO ...]   (the device table, for PlainCID_LAN)
// Each standard-input line is dialled with MakeCall (TeniaSP_TCP); an empty line or the end of input
// clears the controllers and exits.
using System;
using System.Reflection;
using System.Threading;
using DrariVik.EldaVel;

namespace CIDMonitor
{
    /// <summary>
    /// Main either stores the CTI settings from the command line and returns, or builds one watched
    /// controller per configured port and then reads dial lines from standard input until it exits.
    /// </summary>
    class Program
    {
        static void OnMessage(object sender, MessageThrowArgs e) { Console.WriteLine("Message: " + e.Message); }
        static void OnCallerID(object sender, CallerIDArgs e) { Console.WriteLine("CallerID: device {0}, port {1}, {2}", e.DeviceID, e.PortNo, e.CallerID); }
        /// <summary>
        /// TrimEnd removes trailing whitespace, such as a line break, because WriteLine adds its
        /// own.
        /// </summary>
        static void OnLog(object sender, SocketLogEventArgs e) { Console.WriteLine("Log: " + e.Message.TrimEnd()); }
        static void OnError(object sender, ErrorLogEventArgs e) { Console.WriteLine("Error: " + e.Message.TrimEnd()); }

        /// <summary>
        /// Prints every event the controller has; the controllers share the event names, not a type.
        /// </summary>
        static T Watch<T>(T controller)
        {
            // Events are matched to these delegates by their exact delegate type, not by name, so
            // only events typed with one of these four handler delegates get a printing handler.
            Delegate[] handlers = { new MessageThrowHandler(OnMessage), new CallerIDHandler(OnCallerID), new SocketLogHandler(OnLog), new ErrorLogHandler(OnError) };
            foreach (EventInfo e in typeof(T).GetEvents())
            {
                e.AddEventHandler(controller, Array.Find(handlers, handler => handler.GetType() == e.EventHandlerType));
            }
            // Returning the same controller lets the call wrap a constructor inside Add.
            return controller;
        }

        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "set")
            {
                // "set" needs seven more arguments in order, args[1] to args[7]; with fewer, the
                // indexing throws IndexOutOfRangeException.
                PlainCIDGlobalArgs.SetCTIInformation(args[1], args[2], args[3], args[4], args[5], args[6], args[7]);
                return;
            }
            PlainCIDGlobalArgs.GetOldRegistry();
            PlainCIDGlobalArgs.ArgsSet();

            DeviceStatusCollection devices = new DeviceStatusCollection();
            foreach (string arg in args)
            {
                // For "A1:3" the device gets DeviceID "A1" and PortNo 3; with "A1:3:9" anything
                // after the second part is ignored. An argument without a colon throws at
                // parts[1], and a non-numeric port makes int.Parse throw FormatException.
                string[] parts = arg.Split(':');
                DeviceStatus device = new DeviceStatus();
                device.DeviceID = parts[0];
                device.PortNo = int.Parse(parts[1]);
                devices.Add(device);
            }

            CIDSVRUDPControllerCollection svrUdp = new CIDSVRUDPControllerCollection();
            CIDSVRTCPControllerCollection svrTcp = new CIDSVRTCPControllerCollection();
            CIDMANTCPControllerCollection manTcp = new CIDMANTCPControllerCollection();
            CIDLanControllerCollection lan = new CIDLanControllerCollection();
            CIDSKTControllerCollection skt = new CIDSKTControllerCollection();
            CIDTnSPControllerCollection teniaSP = new CIDTnSPControllerCollection();
            // CTIServerType is read once per port, so every controller is of the same type; a type
            // missing from the switch adds nothing.
            foreach (string port in PlainCIDGlobalArgs.CTIServerPort)
            {
                switch (PlainCIDGlobalArgs.CTIServerType)
                {
                    case CTIServerType.DrariVik_UDP: svrUdp.Add(Watch(new CIDSVRController_UDP(port))); break;
                    case CTIServerType.DrariVik_TCP: svrTcp.Add(Watch(new CIDSVRController_TCP(port))); break;
                    case CTIServerType.PlainMAN_TCP: manTcp.Add(Watch(new CIDMANController_TCP(port))); break;
                    // Only the LAN controller receives the device table built from the arguments.
                    case CTIServerType.PlainCID_LAN: lan.Add(Watch(new CIDLanController(devices, port))); break;
                    case CTIServerType.SK070CID: skt.Add(Watch(new CIDSKTController(port))); break;
                    case CTIServerType.TeniaSP_TCP: teniaSP.Add(Watch(new CIDTnSPController_TCP(port))); break;
                }
            }
            Console.WriteLine("Monitoring {0} on port {1}", PlainCIDGlobalArgs.CTIServerType, string.Join(", ", PlainCIDGlobalArgs.CTIServerPort));

            // The TCP links are meant to be checked now and then: ReConnect restarts a dropped one.
            Timer reConnect = new Timer(state =>
            {
                // Runs on a thread-pool thread every 5000 ms, first 5000 ms after creation, at the
                // same time as the input loop; UDP, LAN and SK070 controllers are not reconnected.
                foreach (CIDSVRController_TCP controller in svrTcp) controller.ReConnect();
                foreach (CIDMANController_TCP controller in manTcp) controller.ReConnect();
                foreach (CIDTnSPController_TCP controller in teniaSP) controller.ReConnect();
            }, null, 5000, 5000);

            string line;
            // The loop ends on a null line at the end of input, or on an empty line.
            while (!string.IsNullOrEmpty(line = Console.ReadLine()))
            {
                // With no TeniaSP controllers configured, each line is read and ignored.
                foreach (CIDTnSPController_TCP controller in teniaSP)
                {
                    Console.WriteLine("MakeCall {0}: {1}", line, controller.MakeCall(line));
                }
            }
            // Disposing the timer first stops new reconnect ticks from starting while the
            // collections are cleared.
            reConnect.Dispose();
            svrUdp.Clear();
            svrTcp.Clear();
            manTcp.Clear();
            lan.Clear();
            skt.Clear();
            teniaSP.Clear();
        }
    }
}
