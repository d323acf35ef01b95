/*
 * Listens for UDP datagrams on a background thread, joins their text into a buffer, and cuts out
 * messages framed between the STX (0x02) and ETX (0x03) control characters. Each message that has
 * both P{digits} and C{digits} fields becomes a CallerIDEvent, but only when its device ID is
 * found in the DeviceStatusCollection given to the constructor. Every non-empty datagram is also
 * published raw through LogEvent, and receive failures through ErrorLogEvent. All three events are
 * raised on the receive thread. The constructor starts that thread at once, and Dispose stops it
 * and closes the socket.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;

namespace DrariVik.EldaVel
{
    public class CIDLanController : IDisposable
    {
        private Thread _UDPReceive;
        private Socket _Socket;
        /// <summary>
        /// Holds text that does not yet form a complete framed message. AppendMessage carries it
        /// from one datagram to the next.
        /// </summary>
        private string _buffer = string.Empty;
        /// <summary>
        /// Loop condition of the receive thread. Dispose clears it, and so does an unexpected
        /// error.
        /// </summary>
        private bool _isThreading = true;

        private DeviceStatusCollection _deviceStatusCollection;

        public event SocketLogHandler LogEvent;
        public event ErrorLogHandler ErrorLogEvent;
        public event CallerIDHandler CallerIDEvent;

        /// <summary>
        /// The port string is parsed on the receive thread, not here. A value that is not an
        /// integer is reported through ErrorLogEvent instead of being thrown to the caller.
        /// </summary>
        public CIDLanController(DeviceStatusCollection deviceStatusCol, string sUDPReceivePort)
        {
            this._deviceStatusCollection = deviceStatusCol;

            this._isThreading = true;
            _UDPReceive = new Thread(new ParameterizedThreadStart(UDPReceive));
            _UDPReceive.Start(sUDPReceivePort);
        }

        private void SocketLogPublish(object sender, SocketLogEventArgs e)
        {
            if (LogEvent != null)
                LogEvent(sender, e);
        }

        private void ErrorLogPublish(object sender, ErrorLogEventArgs e)
        {
            if (ErrorLogEvent != null)
                ErrorLogEvent(sender, e);
        }

        /// <summary>
        /// The device lookup is skipped when no handler is attached. A message whose DeviceID is
        /// not in the collection is dropped silently. Otherwise PortNo is copied from the matching
        /// device before the event is raised.
        /// </summary>
        private void CallerIDPublish(object sender, CallerIDArgs e)
        {
            if (CallerIDEvent != null)
            {
                DeviceStatus device = this._deviceStatusCollection.FindDevice(e.DeviceID);
                if (device != null)
                {
                    e.PortNo = device.PortNo;

                    CallerIDEvent(sender, e);
                }
            }
        }

        private void UDPReceive(object sPort)
        {
            try
            {
                IPEndPoint ipep = new IPEndPoint(IPAddress.Any, int.Parse(sPort.ToString()));
                byte[] buff = new byte[1024];

                _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                _Socket.Bind(ipep);

                // ReceiveFrom overwrites ep with the sender's address on each call; its first
                // value only fixes the address family.
                EndPoint ep = ipep;
                while (_isThreading)
                {
                    // A new 1024-byte buffer is used for each datagram. A longer datagram raises
                    // the MessageSize error handled below.
                    buff = new byte[1024];
                    int recvSize;
                    // A datagram longer than the buffer or a reset is reported, and the next
                    // datagram is awaited.
                    try
                    {
                        recvSize = _Socket.ReceiveFrom(buff, ref ep);
                    }
                    catch (SocketException se)
                    {
                        // Any other socket error leaves the loop and reaches the outer
                        // SocketException handler, which ends the thread.
                        if (se.SocketErrorCode != SocketError.MessageSize && se.SocketErrorCode != SocketError.ConnectionReset)
                        {
                            throw;
                        }
                        ErrorLogPublish(this, new ErrorLogEventArgs(string.Format("UDP Data Receive 에러, 원인 : {0}\r\n", se.Message)));
                        continue;
                    }
                    // Only the received byte count is decoded, using the platform's default
                    // encoding.
                    string msg = Encoding.Default.GetString(buff, 0, recvSize);

                    if (msg.Length > 0)
                    {
                        // Framing runs before logging, so CallerIDEvent handlers for a datagram
                        // run before LogEvent sees it.
                        AppendMessage(msg);

                        string data
                            = string.Format("[LAN:{0}]  {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), msg);
                        SocketLogPublish(this, new SocketLogEventArgs(data));
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Reached when Dispose aborts the thread. The socket is closed here as well as in
                // Dispose.
                if (_Socket != null)
                    _Socket.Close();
            }
            catch (SocketException se)
            {
                // A socket error other than the two tolerated codes, including a failed Bind, is
                // reported and ends the receive thread.
                string log = string.Format("UDP Data Receive 에러, 원인 : {1}\r\n",
                                      DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                      se.Message);

                ErrorLogPublish(this, new ErrorLogEventArgs(log));
            }
            catch (Exception e)
            {
                // Any other failure, such as a port string that does not parse, stops the loop,
                // closes the socket and drops any partial message text.
                _isThreading = false;

                if (_Socket != null)
                    _Socket.Close();

                _buffer = string.Empty;

                string log = string.Format("[{0}]  [CIDLanController] UDP Data Receive 에러, 원인 : {1}\r\n",
                      DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                      e.Message);

                ErrorLogPublish(this, new ErrorLogEventArgs(log));
            }
        }

        /// <summary>
        /// Line breaks are removed before matching, so a message split across datagrams can join
        /// up. Example: the buffer receives STX P{01}C{0101} ETX STX P{0. "P{01}C{0101}" is
        /// dispatched and STX P{0 stays in the buffer. A later datagram "2}C{0202}" followed by ETX
        /// completes it as "P{02}C{0202}".
        /// </summary>
        private void AppendMessage(string sMessage)
        {
            _buffer += sMessage.Replace("\r\n", "").Replace("\n", "");

            // Matches the text after an STX up to an ETX, without the framing characters. The
            // character class excludes STX.
            Regex framedMessage = new Regex("(?<=\u0002)[^\\\u0002]+(?=\u0003)");

            MatchCollection messageCol = framedMessage.Matches(_buffer);
            foreach (Match m in messageCol)
            {
                MatchEval(m.Value);
            }

            // The messages just handled leave the buffer; an unfinished one stays for the next
            // datagram.
            Regex remove = new Regex("\u0002[^\u0002]+\u0003");
            _buffer = remove.Replace(_buffer, "");

            // The test is made on the raw datagram, not the buffer. A datagram ending in ETX, with
            // or without a trailing CRLF, therefore discards whatever text is still left over.
            if (sMessage.EndsWith("\u0003") || sMessage.EndsWith("\u0003\r\n"))
            {
                _buffer = string.Empty;
            }
        }


        /// <summary>
        /// Each field may appear anywhere in the message, may be empty, and holds digits only.
        /// Example: "P{3}C{0212345678}" gives DeviceID "3" and CallerID "0212345678". A message
        /// missing either field raises nothing.
        /// </summary>
        private void MatchEval(string source)
        {
            Regex deviceIDField = new Regex("(?<=P{)[0-9]*(?=})");
            Regex callerIDField = new Regex("(?<=C{)[0-9]*(?=})");

            if (deviceIDField.IsMatch(source) && callerIDField.IsMatch(source))
            {
                Match deviceID = deviceIDField.Match(source);
                Match callerID = callerIDField.Match(source);

                CallerIDPublish(this, new CallerIDArgs(deviceID.Value, callerID.Value));
            }
        }
        
        /// <summary>
        /// Waits at most 1 ms for the thread before aborting it. Errors are reported through
        /// ErrorLogEvent, not thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _isThreading = false;

                if (_UDPReceive != null)
                {
                    _UDPReceive.Join(1);
                    _UDPReceive.Abort();
                }

                if (_Socket != null)
                    _Socket.Close();
            }
            catch (Exception e)
            {
                string log = string.Format("[{0}]  [CIDLanController] Dispose 에러, 원인 : {1}\r\n",
                      DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                      e.Message);

                ErrorLogPublish(this, new ErrorLogEventArgs(log));
            }
        }
    }
}
