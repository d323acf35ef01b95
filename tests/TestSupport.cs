using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The settings are static and option.ini is shared, and the remoting listener registers one named
// channel a process: no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class TestSupport
    {
        public static int FreeTcpPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static int FreeUdpPort()
        {
            using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)client.Client.LocalEndPoint).Port;
            }
        }

        /// <summary>
        /// Sends until received holds, for a peer that may not be listening yet.
        /// </summary>
        public static bool SendUntil(Action send, Func<bool> received)
        {
            for (int i = 0; i < 50; i++)
            {
                send();
                if (WaitUntil(received, 200))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>
    /// One of the solution's programs run with mono as a child process; its output lines are kept.
    /// </summary>
    sealed class ChildProcess : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _lines = new List<string>();

        public ChildProcess(string exeName, string arguments)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName);
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            _process = Process.Start(info);
            _process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
        }

        public int Count(string text)
        {
            lock (_lines)
            {
                return _lines.FindAll(line => line.Contains(text)).Count;
            }
        }

        public bool WaitFor(string text)
        {
            return TestSupport.WaitUntil(() => Count(text) > 0);
        }

        public void Send(string line)
        {
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
        }

        public void EndInput()
        {
            _process.StandardInput.Close();
        }

        /// <summary>
        /// The exit code, or -1 while it still runs after ten seconds.
        /// </summary>
        public int ExitCode()
        {
            return _process.WaitForExit(10000) ? _process.ExitCode : -1;
        }

        public void Kill()
        {
            _process.Kill();
            _process.WaitForExit();
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }
            _process.Dispose();
        }
    }
}
