// Example: a listener or a talker against a CTI remoting server.
// Usage: mono RemotingClient.exe listen HOST PORT | talk HOST PORT
using System;
using System.Threading;
using Weltetec.Remoting;
using Weltetec.Remoting.Object;

namespace RemotingClient
{
    /// <summary>
    /// Two modes chosen by the first argument: "listen" prints each event the listener raises until
    /// Enter is pressed, then lists its channel names and closes; "talk" sends each input line as a
    /// test message, or as a caller ID when the line starts with "cid ".
    /// </summary>
    class Program
    {
        /// <summary>
        /// args needs at least three items, and int.Parse throws on a port that is not a number,
        /// before any connection; an unknown mode does nothing.
        /// </summary>
        static void Main(string[] args)
        {
            string host = args[1];
            int port = int.Parse(args[2]);
            if (args[0] == "listen")
            {
                CTIRemotingListener listener = new CTIRemotingListener();
                listener.RemoteState += (sender, e) => Console.Write("RemoteState: " + e);
                listener.TestMessageArrived += (sender, e) => Console.Write("TestMessageArrived: " + e);
                listener.CallerIDArrived += (sender, e) => Console.WriteLine("CallerIDArrived: " + e);
                listener.ServerState += (sender, e) => Console.Write("ServerState: " + e);
                listener.Ring += (sender, e) => Console.WriteLine("Ring");
                listener.Open(host, port);
                // Events arrive on other threads while the main thread waits here for Enter.
                Console.ReadLine();
                foreach (string name in listener.GetChannelNames())
                {
                    Console.WriteLine(name);
                }
                listener.Close();
            }
            else if (args[0] == "talk")
            {
                CTIRemotingTalker talker = new CTIRemotingTalker();
                // Open connects on its own thread; its first state, TalkerOpen or TalkerOpenFail, ends it.
                ManualResetEvent opened = new ManualResetEvent(false);
                talker.RemoteState += (sender, e) => { Console.Write("RemoteState: " + e); opened.Set(); };
                talker.Open(host, port);
                // Waits at most ten seconds and ignores the result; a send made before the talker
                // is open reports MessageSendFail.
                opened.WaitOne(10000);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.StartsWith("cid "))
                    {
                        CallerIDArgs callerID = new CallerIDArgs();
                        // "cid 0101234567" gives CallerID "0101234567": Substring(4) drops the
                        // prefix and Trim removes the spaces around the number.
                        callerID.CallerID = line.Substring(4).Trim();
                        callerID.CatchDate = DateTime.Now;
                        talker.CallerIDMessageSend(talker, callerID);
                    }
                    else
                    {
                        talker.TestMessageSend(talker, new TestMessageArgs(line));
                    }
                }
                talker.Close();
            }
        }
    }
}
