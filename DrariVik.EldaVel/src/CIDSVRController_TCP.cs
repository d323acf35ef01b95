/*
 * Keeps one outbound TCP link to the CTI server and splits what it receives into brace-wrapped
 * messages. The constructor parses the port and starts a thread running TCPReceive. That thread
 * connects to the configured IP, sends a login line made of a fixed ASCII prefix and the company
 * ID, then reads in a loop and raises MessageThrowEvent and LogEvent for each whole frame. When
 * the link ends, the thread leaves _Socket null and _isThreading false. ReConnect uses these
 * fields to restart the thread or to probe an idle link, and Dispose closes the socket and aborts
 * the thread.
 */
namespace DrariVik.EldaVel
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    public class CIDSVRController_TCP : IDisposable
    {
        #region Thread Fields

        private Thread _TCPReceive = null;
        private Socket _Socket = null;

        #endregion

        #region Publish Events
        public event SocketLogHandler LogEvent;
        public event ErrorLogHandler ErrorLogEvent;
        public event MessageThrowHandler MessageThrowEvent;
        #endregion

        #region Private Fields

        /// <summary>
        /// Loop condition for the receive thread. It is cleared by Dispose and on every exit from
        /// TCPReceive, and set again right before each new thread starts; false with a null _Socket
        /// tells ReConnect that no loop is running.
        /// </summary>
        private bool _isThreading = true;
        /// <summary>
        /// Remains -1 if the constructor got no port text, which stops ReConnect from ever starting
        /// a thread.
        /// </summary>
        private int _TCPPort = -1;
        /// <summary>
        /// Refreshed on each non-empty read; ReConnect compares it against one minute ago to decide
        /// on a probe.
        /// </summary>
        private DateTime _lastMessageTime = DateTime.Now;

        #endregion

        #region SyncObject

        /// <summary>
        /// Lock shared by the constructor and ReConnect; it keeps two ReConnect calls from both
        /// starting a thread, but TCPReceive and Dispose do not take it.
        /// </summary>
        public object syncRoot = new object();

        #endregion

        #region Construct

        /// <summary>
        /// 초기화
        /// </summary>
        /// <param name="sTCPReceivePort">TCP 포트 번호</param>
        public CIDSVRController_TCP(string sTCPReceivePort)
        {
            lock (syncRoot)
            {

                if (_Socket == null || !_Socket.Connected)
                {
                    _isThreading = true;
                    if (!string.IsNullOrEmpty(sTCPReceivePort))
                    {
                        // A non-numeric port makes int.Parse throw out of the constructor; "-1"
                        // parses and starts no thread.
                        this._TCPPort = int.Parse(sTCPReceivePort);

                        if (_TCPPort != -1)
                        {
                            this._TCPReceive = new Thread(new ThreadStart(TCPReceive));
                            this._TCPReceive.Start();
                        }
                    }

                }
            }
        }

        #endregion

        #region Event Publish Method

        /// <summary>
        /// Each publish method raises its event only when a handler is attached; calls come from
        /// the receive thread, or through Dispose from ReConnect's caller.
        /// </summary>
        private void SocketLogPublish(object sender, SocketLogEventArgs e)
        {
            if (this.LogEvent != null) this.LogEvent(sender, e);
        }

        private void ErrorLogPublish(object sender, ErrorLogEventArgs e)
        {
            if (this.ErrorLogEvent != null) this.ErrorLogEvent(sender, e);
        }

        private void MessageThrowPublish(object sender, MessageThrowArgs e)
        {
            if (this.MessageThrowEvent != null) this.MessageThrowEvent(sender, e);
        }

        #endregion

        #region Thread Method

        /// <summary>
        /// TCP Data 수신 Thread Method
        /// </summary>
        private void TCPReceive()
        {
            IPEndPoint ipep;
            Byte[] receiveBytes;
            string sInString;

            int bytes;
            try
            {
                // A malformed server IP makes IPAddress.Parse throw, which ends in the general
                // catch and an ErrorLogEvent.
                ipep = new IPEndPoint(IPAddress.Parse(PlainCIDGlobalArgs.CTIServerIP), _TCPPort);
                _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Only sends time out, after 5000 ms; Receive has no timeout and waits for data or
                // a close.
                _Socket.SendTimeout = 5000;
                _Socket.Connect(ipep);

                sInString = string.Empty;

                receiveBytes = Encoding.ASCII.GetBytes("weltetec," + PlainCIDGlobalArgs.CompanyID);
                // The login line goes out once per connection, before the read loop.
                _Socket.Send(receiveBytes, receiveBytes.Length, SocketFlags.None);

                while (_isThreading)
                {
                    receiveBytes = new Byte[1024];
                    // Blocks until data arrives; 0 means the server closed the link.
                    bytes = _Socket.Receive(receiveBytes);

                    if (bytes != 0)
                    {
                        // Each read is added to what is left of the last one. The full 1024-byte
                        // buffer is decoded, so the trailing NULs are removed only by the trim
                        // below.
                        sInString += Encoding.ASCII.GetString(receiveBytes);
                        _lastMessageTime = DateTime.Now;
                        sInString = sInString.Trim(new char[] { '\t', '\r', '\n', '\0' });

                        // Every whole brace-wrapped message at the front is published; an unfinished
                        // one waits for the next read, and text outside braces is dropped.
                        int nEnd;
                        // Example: held text "{A}{B" gives nEnd 2, so "{A}" is raised and "{B"
                        // waits; after a read of "C}" the text "{BC}" is raised.
                        while (sInString.StartsWith("{") && (nEnd = sInString.IndexOf('}')) > 0)
                        {
                            string sMessage = sInString.Substring(0, nEnd + 1);
                            // Trimming the remainder removes line ends between frames, so the next
                            // frame still starts with "{".
                            sInString = sInString.Substring(nEnd + 1).Trim(new char[] { '\t', '\r', '\n', '\0' });
                            MessageThrowPublish(this, new MessageThrowArgs(sMessage));

                            // Log Event Call
                            string sLog = string.Format("[TCP:{0}]  {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), sMessage);
                            SocketLogPublish(this, new SocketLogEventArgs(sLog));
                        }
                        // Text that does not open a frame is thrown away whole. For example,
                        // "xyz{A}" is dropped along with "{A}".
                        if (!sInString.StartsWith("{"))
                            sInString = string.Empty;
                    }
                    else
                    {
                        // The server closed the link: the loop stops and _Socket goes null, the
                        // state in which ReConnect starts a new thread.
                        _isThreading = false;

                        if (_Socket != null)
                        {
                            if (_Socket.Connected)
                                _Socket.Shutdown(SocketShutdown.Both);

                            _Socket.Close();
                            _Socket = null;
                        }
                    }
                } //while

            }
            catch (ThreadAbortException) //쓰레드 종료
            {
                // Reached when Dispose aborts the thread; the socket is released quietly and no
                // error is published.
                this._isThreading = false;
                if (_Socket != null)
                {
                    if (_Socket.Connected)
                        _Socket.Shutdown(SocketShutdown.Both);

                    _Socket.Close();
                    _Socket = null;
                }

            }
            catch (SocketException nsEx) //쓰레드 종료
            {
                // Failed connects, send timeouts and broken reads land here; the cleanup leaves
                // the fields in the state ReConnect needs for a restart.
                this._isThreading = false;
                if (_Socket != null)
                {
                    if (_Socket.Connected)
                        _Socket.Shutdown(SocketShutdown.Both);

                    _Socket.Close();
                    _Socket = null;
                }

                string sMsg = string.Format("TCP Data Receive 에러, 원인 : {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), nsEx.Message);
                ErrorLogPublish(this, new ErrorLogEventArgs(sMsg));
            }
            catch (Exception ex) //쓰레드 종류
            {
                this._isThreading = false;
                if (_Socket != null)
                {
                    if (_Socket.Connected)
                        _Socket.Shutdown(SocketShutdown.Both);

                    _Socket.Close();
                    _Socket = null;
                    
                }

                string sMsg = string.Format("[{0}]  [CIDSVRController_TCP] TCP Data Receive 에러, 원인 : {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ex.Message);
                ErrorLogPublish(this, new ErrorLogEventArgs(sMsg));
            }

        }

        #endregion
        /// <summary>
        /// Called repeatedly by the owner; under syncRoot each call either starts a new receive
        /// thread (no socket and no loop), or probes a connected link idle for over a minute.
        /// Example: a last read 90 seconds ago is earlier than now minus 60 seconds, so the
        /// four-byte ASCII probe is sent. A thread that is still connecting, or a socket that is
        /// set but not connected, is left alone.
        /// </summary>
        public void ReConnect()
        {
            byte[] receiveBytes;
            lock (syncRoot)
            {
                if (_Socket == null && !_isThreading)
                {
                    if (_TCPPort != -1)
                    {
                        this._isThreading = true;
                        this._TCPReceive = new Thread(new ThreadStart(TCPReceive));
                        this._TCPReceive.Start();
                    }
                }
                else if (_Socket != null && _Socket.Connected)
                {
                    if (DateTime.Compare(_lastMessageTime, DateTime.Now.AddMinutes(-1.0)) < 0)
                    {
                        try
                        {
                            receiveBytes = Encoding.ASCII.GetBytes("Echo");
                            _Socket.Send(receiveBytes, receiveBytes.Length, SocketFlags.None);
                            

                        }                        
                        catch (SocketException)
                        {
                            // A failed probe closes the old link and waits for its receive thread
                            // to end, then starts a new receive thread on a new connection.
                            Dispose();
                            // An unbounded Join: the caller blocks, holding syncRoot, until the
                            // aborted thread has finished.
                            this._TCPReceive.Join();
                            if (this._TCPPort != -1)
                            {
                                this._isThreading = true;
                                this._TCPReceive = new Thread(new ThreadStart(this.TCPReceive));
                                this._TCPReceive.Start();
                            }
                            
                        }
                    }
                }                
            }
        }
        /// <summary>
        /// Clears the flag, shuts down and releases the socket, then aborts the thread. Because
        /// _Socket is nulled first, the abort handler may find nothing left to close. Exceptions go
        /// to ErrorLogEvent rather than to the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this._isThreading = false;                
                if (_Socket != null)
                {
                    if (_Socket.Connected)
                        _Socket.Shutdown(SocketShutdown.Both);
                    _Socket.Close();                    
                    _Socket = null;
                }

                if (_TCPReceive != null)
                    _TCPReceive.Abort();
            }
            catch (Exception ex)
            {
                string sMsg = string.Format("[{0}]  [CIDSVRController_TCP] Dispose 에러, 원인 : {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),ex.Message);
                ErrorLogPublish(this, new ErrorLogEventArgs(sMsg));
            }            
        }
    }
}
