// Stand-in for the CTI remoting server program, which is not part of these libraries: it publishes
// one BroadCaster as tcp://HOST:PORT/CTIServer and prints the hub's log lines.
// Usage: mono CTIServer.exe PORT; a line "ring" broadcasts a RingArgs, a line "close" or the end of
// input broadcasts ServerClose, releases every client and exits.
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using Weltetec.Remoting.Object;

namespace CTIServer
{
    class Program
    {
        static void Main(string[] args)
        {
            // Full, because clients hand the server their BroadCastEventWrapper by reference.
            BinaryServerFormatterSinkProvider serverSink = new BinaryServerFormatterSinkProvider();
            serverSink.TypeFilterLevel = TypeFilterLevel.Full;
            IDictionary properties = new Hashtable();
            properties["port"] = int.Parse(args[0]);
            ChannelServices.RegisterChannel(new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverSink), false);

            // ServerMessage.ToString already ends the line.
            BroadCaster.ServerMessageArrived += message => Console.Write(message);
            BroadCaster broadCaster = new BroadCaster();
            RemotingServices.Marshal(broadCaster, "CTIServer");
            Console.WriteLine("CTIServer listening on port {0}", args[0]);

            IBroadCaster hub = broadCaster;
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "close")
            {
                if (line.Trim() == "ring")
                {
                    hub.BroadCastMessage(new RingArgs());
                }
            }
            hub.BroadCastMessage(new ServerStateArgs(ServerStateType.ServerClose));
            // Each delivery runs on its own asynchronous call; let them reach the clients.
            Thread.Sleep(1000);
            broadCaster.ReleaseAllClient();
        }
    }
}
