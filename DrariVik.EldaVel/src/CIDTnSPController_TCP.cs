/*
 * Keeps a TCP session with a CTI server on a background thread. The thread connects, logs in, then
 * reads length-framed packets, turning screen-popup events into JSON raised through
 * MessageThrowEvent and failed logins into ErrorLogEvent. Every packet shares a 20-byte text
 * header built by MakePacket, which PacketData.AnalysisPacket reads back by fixed offsets. The
 * receive thread and the public MakeCall, ReConnect and Dispose share _Socket and _isThreading and
 * test them to decide whether a session is live. Once the loop ends through disconnect or error,
 * only ReConnect starts a new thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.IO;

namespace DrariVik.EldaVel
{
    /// <summary>
    /// One instance holds one socket field and one receive-thread field, both started by the
    /// constructor and replaced by ReConnect.
    /// </summary>
    public class CIDTnSPController_TCP : IDisposable
    {
        #region Event
        /// <summary>
        /// Socket Call/Login 정보 전달 Event 입니다.
        /// </summary>
        public event SocketLogHandler LogEvent;

        /// <summary>
        /// Error Log Event 입니다.
        /// </summary>
        public event ErrorLogHandler ErrorLogEvent;

        /// <summary>
        /// Incoming Call 정보를 전달하는 Event 입니다.
        /// 이벤트 발생 인자는 Call 정보를 포함한 JSON String 입니다.
        /// </summary>
        public event MessageThrowHandler MessageThrowEvent;
        #endregion

        #region Field

        /// <summary>
        /// Runs TCPReceive; a new thread is made on each start and Dispose aborts the current one.
        /// </summary>
        private Thread _TCPReceive = null;
        /// <summary>
        /// Assigned only by TCPReceive and set to null by whichever path closes it; null together
        /// with a false _isThreading is the stopped state that ReConnect restarts from.
        /// </summary>
        private Socket _Socket = null;

        /// <summary>
        /// Loop flag for TCPReceive, cleared on disconnect, in every catch block and by Dispose;
        /// MakeCall refuses to send while it is false.
        /// </summary>
        private bool _isThreading = true;
        /// <summary>
        /// Stays -1 when no port was given, which keeps both the constructor and ReConnect from
        /// starting a thread.
        /// </summary>
        private int _TCPPort = -1;
        /// <summary>
        /// Stamped on each complete frame; ReConnect compares it with one minute ago to judge a
        /// stale connection.
        /// </summary>
        private DateTime _lastMessageTime = DateTime.Now;

        /// <summary>
        /// Four-character codes that are written into, or compared with, header bytes 4 to 7.
        /// </summary>
        private string TN_CMD_APP_LOGIN = "1901";
        private string TN_CMD_APP_LOGOUT = "1902";
        private string TN_CMD_APP_MAKECALL = "1903";
        private string TN_EVT_APP_LOGIN = "1951";
        private string TN_EVT_APP_LOGOUT = "1952";
        private string TN_EVT_APP_MAKECALL = "1953";
        private string TN_EVT_APP_SCREENPOPUP = "1961";

        /// <summary>
        /// Taken by the constructor and ReConnect only; Dispose and the receive thread run without
        /// it.
        /// </summary>
        public object syncRoot = new object();
        #endregion

        #region Public Method

        /// <summary>
        /// Tenia SP의 Packet을 TCP로 Receive 하기위한 Init 메서드 입니다.
        /// </summary>
        /// <param name="sTCPReceivePort">수신받을 Port입니다.</param>
        public CIDTnSPController_TCP(string sTCPReceivePort)
        {
            lock (syncRoot)
            {
                // In the constructor the socket field is still null here, so this test passes.
                if ((this._Socket == null) || (!this._Socket.Connected))
                {
                    this._isThreading = true;

                    if (!string.IsNullOrEmpty(sTCPReceivePort))
                    {
                        // Int32.Parse throws on a non-numeric port, so construction fails instead
                        // of starting the thread; a port given as "-1" parses but starts nothing.
                        this._TCPPort = Int32.Parse(sTCPReceivePort);
                        if (_TCPPort != -1)
                        {
                            this._TCPReceive = new Thread(new ThreadStart(TCPReceive));
                            // Returns at once; connect and login happen on the new thread, so
                            // their failures come out later through ErrorLogEvent, not as
                            // exceptions here.
                            this._TCPReceive.Start();
                        }
                    }
                }
            }
        }

        #endregion

        #region Private Method
        private void SocketLogPublish(object sender, SocketLogEventArgs e)
        {
            if (LogEvent != null)
            {
                LogEvent(sender, e);
            }
        }

        private void ErrorLogPublish(object sender, ErrorLogEventArgs e)
        {
            if (ErrorLogEvent != null)
            {
                ErrorLogEvent(sender, e);
            }
        }

        /// <summary>
        /// MessageThrowPublish and SocketLogPublish run inside the receive loop's try block, so an
        /// exception thrown by a handler ends the loop, sends a logout and is logged.
        /// </summary>
        private void MessageThrowPublish(object sender, MessageThrowArgs e)
        {
            if (MessageThrowEvent != null)
            {
                MessageThrowEvent(sender, e);
            }
        }

        /// <summary>
        /// Connects to PlainCIDGlobalArgs.CTIServerIP on _TCPPort, sends the login command, then
        /// reads one frame per pass until _isThreading goes false. Each exit path closes the socket
        /// and clears _Socket, unless Dispose has already taken it.
        /// </summary>
        private void TCPReceive()
        {
            try
            {
                // A malformed CTIServerIP throws FormatException before any socket exists, so the
                // general catch only logs it.
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(PlainCIDGlobalArgs.CTIServerIP), this._TCPPort);

                this._Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Only sends are bounded, at 5 seconds; Receive has no timeout and waits as long
                // as the link stays open.
                this._Socket.SendTimeout = 5000;
                this._Socket.Connect(endPoint);

                byte[] bytePacket = new byte[1024];
                string json = string.Empty;
                // The login body is 29 bytes, so the header size field reads 000049.
                byte[] aPacket = MakePacket(SPLoginBody(), TN_CMD_APP_LOGIN);
                _Socket.Send(aPacket, aPacket.Length, SocketFlags.None);
                int RecvByteLen = 0;

                while (this._isThreading)
                {
                    // A fresh zeroed buffer per frame: AnalysisPacket reads fixed offsets up to
                    // byte 545, and bytes past the frame must be zeros that trim away rather than
                    // leftovers from an earlier, longer frame.
                    bytePacket = new byte[1024];
                    // Receive blocks until data arrives or the link fails. Reads go on until one
                    // whole frame is in: the 20-byte header first, then the rest of the total size
                    // that the header gives at bytes 13-18.
                    int FrameSize = 20;
                    RecvByteLen = 0;
                    do
                    {
                        // The count asked for never exceeds what is still missing, so RecvByteLen
                        // lands exactly on 20 before the size is parsed. For example, reads of 8
                        // and 12 bytes complete the header; a size of 000546 then asks for 526
                        // more.
                        int ReadLen = this._Socket.Receive(bytePacket, RecvByteLen, FrameSize - RecvByteLen, SocketFlags.None);
                        // A zero-length read means the peer closed; resetting to 0 ends the
                        // do-loop and is the disconnect signal tested below.
                        RecvByteLen = (ReadLen == 0) ? 0 : RecvByteLen + ReadLen;
                        if (RecvByteLen == 20)
                        {
                            // A non-numeric size field makes Int32.Parse throw, ending the thread
                            // through the general catch.
                            FrameSize = Int32.Parse(Encoding.Default.GetString(bytePacket, 13, 6));
                        }
                    }
                    while (RecvByteLen != 0 && RecvByteLen < FrameSize);

                    if (RecvByteLen != 0)
                    {
                        this._lastMessageTime = DateTime.Now;
                        PacketData MyPacket = new PacketData();
                        // A parse failure does not throw: PacketData resets itself, so PacketType
                        // is empty and the frame fails the TNP check below.
                        MyPacket.AnalysisPacket(bytePacket);
                        // Frames other than screen-popup and failed-login events are read and
                        // dropped.
                        if (MyPacket.PacketType.Equals("TNP"))
                        {
                            if (MyPacket.PacketKind.Equals(TN_EVT_APP_SCREENPOPUP))
                            {
                                string callID = string.Empty;
                                string sysno = "0";
                                string portno = "00";
                                // Example: LineNo 123456 gives sysno 2 and portno 34; a line
                                // shorter than four characters keeps the defaults 0 and 00.
                                if (MyPacket.LineNo.Length >= 4)
                                {
                                    sysno = MyPacket.LineNo.Substring(1, 1);
                                    portno = MyPacket.LineNo.Substring(2, 2);
                                }

                                // Without a ConnectionID from the server, the call ID is a
                                // 17-digit millisecond timestamp followed by sysno and portno, 20
                                // characters with the defaults.
                                if (string.IsNullOrEmpty(MyPacket.ConnectionID))
                                {
                                    callID = DateTime.Now.ToString("yyyyMMddHHmmssfff") + sysno + portno;
                                }
                                else
                                {
                                    callID = MyPacket.ConnectionID;
                                }

                                // DNIS and AliasName are always empty, and ToNo carries the whole
                                // trimmed line number.
                                json = "{\"SystemName\" : " + "\"" + "TeniaSP" + "\"" + "," +
                                    "\"CompanyID\" : " + "\"" + PlainCIDGlobalArgs.CompanyID + "\"" + "," +
                                    "\"MessageType\" : " + "\"" + "IN" + "\"" + "," +
                                    "\"BoundType\" : " + "\"" + "INBOUND" + "\"" + "," +
                                    "\"CallID\" : " + "\"" + callID + "\"" + "," +
                                    "\"SystemNo\" : " + "\"" + sysno + "\"" + "," +
                                    "\"PortNo\" : " + "\"" + portno + "\"" + "," +
                                    "\"CallerID\" : " + "\"" + MyPacket.CallerID + "\"" + "," +
                                    "\"ToNo\" : " + "\"" + MyPacket.LineNo + "\"" + "," +
                                    "\"DNIS\" : " + "\"" + "" + "\"" + "," +
                                    "\"AliasName\" : " + "\"" + "" + "\"" + "}";

                                this.MessageThrowPublish(this, new MessageThrowArgs(json));
                                string log = string.Format("[TCP:{0}]  {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), json);
                                this.SocketLogPublish(this, new SocketLogEventArgs(log));
                            }
                            else if (MyPacket.PacketKind.Equals(TN_EVT_APP_LOGIN) && MyPacket.PacketResult == false)
                            {
                                //Login fail
                                string log = string.Format("Tenia Softphone Login 에러 발생\r\n" + 
                                    "확인 후 재 접속을 해 주시기 바랍니다., 원인 : {0}", MyPacket.PacketUsrData);
                                // Only the error event is raised; the loop goes on reading the
                                // same socket and no new login is sent.
                                this.ErrorLogPublish(this, new ErrorLogEventArgs(log));
                            }
                        }
                    }
                    else // Socket disconnect
                    {
                        // Clearing the flag ends the while-loop after this pass, so the thread
                        // exits and ReConnect finds _Socket null and _isThreading false.
                        this._isThreading = false;

                        if (this._Socket != null)
                        {
                            if (this._Socket.Connected)
                            {
                                this._Socket.Shutdown(SocketShutdown.Both);
                            }
                            this._Socket.Blocking = false;
                            this._Socket.Close();
                            this._Socket = null;
                        }
                    }
                    json = string.Empty;
                }
            }
            catch (ThreadAbortException)
            {
                // Reached when Dispose aborts the thread. Dispose has normally cleared _Socket
                // first, so the logout here is sent only if the field still holds a connected
                // socket.
                this._isThreading = false;

                if (this._Socket != null)
                {
                    if (this._Socket.Connected)
                    {
                        byte[] aPacket = MakePacket(SPLogoutBody(), TN_CMD_APP_LOGOUT);
                        _Socket.Send(aPacket, aPacket.Length, SocketFlags.None);
                        this._Socket.Shutdown(SocketShutdown.Both);
                    }

                    this._Socket.Blocking = false;
                    this._Socket.Close();
                    this._Socket = null;
                }
            }
            catch (SocketException ex)
            {
                // Connect, send and receive failures land here; a logout is attempted only while
                // the socket still reports itself connected.
                this._isThreading = false;

                if (this._Socket != null)
                {
                    if (this._Socket.Connected)
                    {
                        byte[] aPacket = MakePacket(SPLogoutBody(), TN_CMD_APP_LOGOUT);
                        _Socket.Send(aPacket, aPacket.Length, SocketFlags.None);
                        this._Socket.Shutdown(SocketShutdown.Both);
                    }
                    this._Socket.Blocking = false;
                    this._Socket.Close();
                    this._Socket = null;
                }

                // The logged text carries only the exception message.
                string log = string.Format("TCP Data Receive 에러, 원인 : {1}\r\n",
                   DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                   ex.Message);
                this.ErrorLogPublish(this, new ErrorLogEventArgs(log));
            }
            catch (Exception ex)
            {
                // Covers a bad server address, a non-numeric frame size and exceptions thrown by
                // event handlers inside the loop.
                this._isThreading = false;

                if (this._Socket != null)
                {
                    if (this._Socket.Connected)
                    {
                        byte[] aPacket = MakePacket(SPLogoutBody(), TN_CMD_APP_LOGOUT);
                        _Socket.Send(aPacket, aPacket.Length, SocketFlags.None);
                        this._Socket.Shutdown(SocketShutdown.Both);
                    }
                    this._Socket.Blocking = false;
                    this._Socket.Close();
                    this._Socket = null;
                }

                string log = string.Format("[{0}]  [CIDTnSPController_TCP] TCP Data Receive 에러, 원인 : {1}\r\n",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    ex.Message);
                this.ErrorLogPublish(this, new ErrorLogEventArgs(log));
            }
        }

        #region Packet Function
        /// <summary>
        /// Tenia SP용 Packet 생성
        /// </summary>
        /// <returns></returns>
        private byte[] MakePacket(byte[] body, string command)
        {
            // Header layout, as text in the default encoding: TNP at 0 to 2, command at 4 to 7,
            // sequence 000 at 9 to 11, total size as six digits at 13 to 18. Bytes 3, 8, 12 and 19
            // stay zero, and AnalysisPacket trims them off.
            byte[] aPacket = new byte[20 + body.Length];
            
            byte[] tnp = Encoding.Default.GetBytes("TNP");
            for (int i = 0; i < tnp.Length; i++)
            {
                aPacket.SetValue(tnp[i], i);
            }

            
            byte[] cmd = Encoding.Default.GetBytes(command);
            for (int i = 0; i < cmd.Length; i++)
            {
                aPacket.SetValue(cmd[i], 4 + i);
            }

            
            byte[] seq = Encoding.Default.GetBytes("000");
            for (int i = 0; i < seq.Length; i++)
            {
                aPacket.SetValue(seq[i], 9 + i);
            }

            // Size counts header plus body, e.g. the 17-byte logout body gives 37, written as
            // 000037.
            byte[] size = Encoding.Default.GetBytes((20 + body.Length).ToString("000000"));
            for (int i = 0; i < size.Length; i++)
            {
                aPacket.SetValue(size[i], 13 + i);
            }

            for (int i = 0; i < body.Length; i++)
            {
                aPacket.SetValue(body[i], 20 + i);
            }

            return aPacket;
        }

        /// <summary>
        /// Tenia SP 로그인 config 생성
        /// </summary>
        /// <returns></returns>
        private byte[] SPLoginBody()
        {
            // Fixed 29-byte body: counselor ID from byte 0, password from byte 17, unused bytes
            // left zero as padding.
            byte[] body = new byte[29];
            
            byte[] idbytes = Encoding.Default.GetBytes(PlainCIDGlobalArgs.CounselorID);
            for (int i = 0; i < idbytes.Length; i++)
            {
                body.SetValue(idbytes[i], 0 + i);
            }

            byte[] pwbytes = Encoding.Default.GetBytes(PlainCIDGlobalArgs.CounselorPW);
            for (int i = 0; i < pwbytes.Length; i++)
            {
                body.SetValue(pwbytes[i], 17 + i);
            }

            return body;
        }

        /// <summary>
        /// Tenia SP logout용 payload 생성
        /// </summary>
        /// <returns></returns>
        private byte[] SPLogoutBody()
        {
            // A 17-byte body holding only the counselor ID, zero padded; sent by Dispose and the
            // catch blocks before shutdown.
            byte[] body = new byte[17];

            byte[] idbytes = Encoding.Default.GetBytes(PlainCIDGlobalArgs.CounselorID);
            for (int i = 0; i < idbytes.Length; i++)
            {
                body.SetValue(idbytes[i], 0 + i);
            }

            return body;
        }

        /// <summary>
        /// Tenia SP ClickToDial용 payload 생성
        /// </summary>
        /// <param name="phoneNumber"></param>
        /// <returns></returns>
        private byte[] SPClickToDialBody(string phoneNumber)
        {
            // A 22-byte body with the dialled number from byte 0; a number longer than 22 bytes
            // makes SetValue throw before anything is sent.
            byte[] body = new byte[22];

            byte[] numbers = Encoding.Default.GetBytes(phoneNumber);
            for (int i = 0; i < numbers.Length; i++)
            {
                body.SetValue(numbers[i], 0 + i);
            }

            return body;
        }
        #endregion

        /// <summary>
        /// True means the bytes were handed to the socket without error, not that a call was
        /// placed; the receive loop does not act on any reply to this command.
        /// </summary>
        public bool MakeCall(string phoneNumber)
        {
            // The call is refused unless the receive loop is running on a live socket. The socket
            // is read once, since the receive thread may close and clear the field meanwhile.
            Socket socket = this._Socket;
            if (socket == null) return false;
            if (_isThreading == false) return false;

            byte[] aPacket = MakePacket(SPClickToDialBody(phoneNumber), TN_CMD_APP_MAKECALL);
            try
            {
                socket.Send(aPacket, aPacket.Length, SocketFlags.None);
            }
            catch (SocketException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restarts the receive thread from one of two states: a clean stop, where the socket is
        /// null and the flag is false, or a socket that still exists but reports disconnected after
        /// more than a minute without a frame, e.g. a last frame 90 seconds ago. In the second case
        /// the old session is torn down first.
        /// </summary>
        public void ReConnect()
        {
            lock (syncRoot)
            {
                if (this._Socket == null && _isThreading == false)
                {
                    if (_TCPPort != -1)
                    {
                        this._isThreading = true;
                        this._TCPReceive = new Thread(new ThreadStart(TCPReceive));
                        this._TCPReceive.Start();
                    }
                }
                else if (DateTime.Compare(_lastMessageTime, DateTime.Now.AddMinutes(-1)) < 0 && _Socket != null && !_Socket.Connected)
                {
                    // The old receive thread must have ended before the new one takes the socket
                    // field, or its cleanup would close the new socket.
                    Dispose();
                    // Waits until the aborted thread has run its catch block, so it has finished
                    // with the fields before a new thread starts.
                    this._TCPReceive.Join();
                    // Dispose cleared the flag, so it is set again here; otherwise the new thread
                    // would log in and leave its loop at once.
                    this._isThreading = true;
                    this._TCPReceive = new Thread(new ThreadStart(TCPReceive));
                    this._TCPReceive.Start();
                }
            }
        }

        /// <summary>
        /// Sends a logout if connected, closes the socket and aborts the receive thread; any
        /// exception is reported through ErrorLogEvent instead of being thrown to the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Cleared first so the receive loop will not start another pass.
                this._isThreading = false;

                // Taken out of the field first, so the receive thread that the close wakes finds
                // null and leaves the socket alone.
                Socket socket = this._Socket;
                this._Socket = null;
                if (socket != null)
                {
                    if (socket.Connected)
                    {
                        byte[] aPacket = MakePacket(SPLogoutBody(), TN_CMD_APP_LOGOUT);
                        socket.Send(aPacket, aPacket.Length, SocketFlags.None);
                        socket.Shutdown(SocketShutdown.Both);
                    }
                    socket.Blocking = false;
                    socket.Close();
                }

                if (this._TCPReceive != null)
                {
                    // Abort raises ThreadAbortException in TCPReceive, whose catch finds _Socket
                    // already null and only clears the flag.
                    this._TCPReceive.Abort();
                }
            }
            catch (Exception ex)
            {
                string log = string.Format("[{0}]  [CIDTnSPController_TCP] Dispose 에러, 원인 : {1}\r\n",
                       DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                       ex.Message);
                this.ErrorLogPublish(this, new ErrorLogEventArgs(log));
            }
        }
        #endregion
    }

    /// <summary>
    /// Decoded form of one received frame; AnalysisPacket fills it from fixed offsets, and only
    /// ConnectionID and CallID have setters.
    /// </summary>
    public class PacketData
    {
        #region Field
        private string _PacketType = string.Empty;
        private string _PacketKind = string.Empty;
        private int _PacketSeq = 0;
        private int _PacketSize = 0;
        private string _LineNo = string.Empty;
        /// <summary>
        /// True when byte 2 of the six-byte device status field, packet offset 28, holds the value
        /// 1.
        /// </summary>
        private bool _PacketResult = false;

        /// <summary>
        /// Filled from the first ^-separated payload, fields 0 to 2.
        /// </summary>
        private string _ConnectionID = string.Empty;
        private string _CallID = string.Empty;
        private string _PacketUsrData = string.Empty;

        /// <summary>
        /// Filled from the second ^-separated payload, fields 0 to 5.
        /// </summary>
        private string _CallType = string.Empty;
        private string _IVRServiceCode = string.Empty;
        private string _CustomerLevel = string.Empty;
        private string _CustomerID = string.Empty;
        private string _CustomerName = string.Empty;
        private string _CallerID = string.Empty;
        #endregion

        #region Property
        public string PacketType
        {
            get { return _PacketType; }
        }

        public string PacketKind
        {
            get { return _PacketKind; }
        }

        public int PacketSeq
        {
            get { return _PacketSeq; }
        }

        public int PacketSize
        {
            get { return _PacketSize; }
        }

        public string LineNo
        {
            get { return _LineNo; }
        }

        public bool PacketResult
        {
            get { return _PacketResult; }
        }

        public string ConnectionID
        {
            get { return _ConnectionID; }
            set { _ConnectionID = value; }
        }

        public string CallID
        {
            get { return _CallID; }
            set { _CallID = value; }
        }

        public string PacketUsrData
        {
            get { return _PacketUsrData; }
        }

        public string CallType
        {
            get { return _CallType; }
        }

        public string IvrServiceCode
        {
            get { return _IVRServiceCode; }
        }

        public string CustomerLevel
        {
            get { return _CustomerLevel; }
        }

        public string CustomerID
        {
            get { return _CustomerID; }
        }

        public string CustomerName
        {
            get { return _CustomerName; }
        }

        public string CallerID
        {
            get { return _CallerID; }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Reads the header fields at 0, 4, 9 and 13, then the line number (6 bytes at 20), device
        /// status (6 at 26) and two 257-byte text payloads at 32 and 289. The buffer must hold at
        /// least 546 bytes; the receive loop passes 1024. On any exception every field is reset, so
        /// a caller sees empty strings and zeros rather than a partial parse.
        /// </summary>
        public void AnalysisPacket(byte[] packet)
        {
            try
            {
                byte[] stx = new byte[4];
                byte[] event_id = new byte[5];
                byte[] seq = new byte[4];
                byte[] payload_size = new byte[7];
                byte[] lineNo = new byte[6];
                byte[] devicestatus = new byte[6];
                byte[] payload = new byte[257];
                byte[] payload2 = new byte[257];


                // Each header slice is one byte wider than its text, so it takes in the zero
                // separator, which Trim then drops.
                Array.Copy(packet, 0, stx, 0, stx.Length);
                Array.Copy(packet, stx.Length, event_id, 0, event_id.Length);
                Array.Copy(packet, stx.Length + event_id.Length, seq, 0, seq.Length);
                Array.Copy(packet, stx.Length + event_id.Length + seq.Length, payload_size, 0, payload_size.Length);

                Array.Copy(packet, 20, lineNo, 0, lineNo.Length);
                Array.Copy(packet, 20 + lineNo.Length, devicestatus, 0, devicestatus.Length);
                Array.Copy(packet, 20 + lineNo.Length + devicestatus.Length, payload, 0, payload.Length);
                Array.Copy(packet, 20 + lineNo.Length + devicestatus.Length + payload.Length, payload2, 0, payload2.Length);

                _PacketType = Encoding.Default.GetString(stx).Trim(new char[] { '\t', '\r', '\n', '\0' });
                _PacketKind = Encoding.Default.GetString(event_id).Trim(new char[] { '\t', '\r', '\n', '\0' });
                // A non-numeric sequence or size throws here and sends the whole parse to the
                // reset in catch.
                _PacketSeq = Int32.Parse(Encoding.Default.GetString(seq).Trim(new char[] { '\t', '\r', '\n', '\0' }));
                _PacketSize = Int32.Parse(Encoding.Default.GetString(payload_size).Trim(new char[] { '\t', '\r', '\n', '\0' }));

                _LineNo = Encoding.Default.GetString(lineNo).Trim(new char[] { '\t', '\r', '\n', '\0' });
                // Compares the raw byte with 1, not with the character '1'.
                _PacketResult = devicestatus[2] == 1;

                string p1 = Encoding.Default.GetString(payload).Trim(new char[] { '\t', '\r', '\n', '\0' });

                if (!string.IsNullOrEmpty(p1))
                {
                    // Example: "A^B^C" gives ConnectionID A, CallID B and PacketUsrData C; fewer
                    // than three fields leaves all three unchanged, and extra fields are ignored.
                    string[] a = p1.Split('^');
                    if (a.Length >= 3)
                    {
                        _ConnectionID = a[0];
                        _CallID = a[1];
                        _PacketUsrData = a[2];
                    }
                }

                string p2 = Encoding.Default.GetString(payload2).Trim(new char[] { '\t', '\r', '\n', '\0' });

                if (!string.IsNullOrEmpty(p2))
                {
                    string[] a = p2.Split('^');
                    // Needs at least six fields; the sixth, CallerID, goes into the popup JSON.
                    if (a.Length >= 6)
                    {
                        _CallType = a[0];
                        _IVRServiceCode = a[1];
                        _CustomerLevel = a[2];
                        _CustomerID = a[3];
                        _CustomerName = a[4];
                        _CallerID = a[5];
                    }
                }
            }
            catch
            {
                _PacketType = string.Empty;
                _PacketKind = string.Empty;
                _PacketSeq = 0;
                _PacketSize = 0;
                _LineNo = string.Empty;
                _PacketResult = false;

                _ConnectionID = string.Empty;
                _CallID = string.Empty;
                _PacketUsrData = string.Empty;

                _CallType = string.Empty;
                _IVRServiceCode = string.Empty;
                _CustomerLevel = string.Empty;
                _CustomerID = string.Empty;
                _CustomerName = string.Empty;
                _CallerID = string.Empty;
            }
        }
        #endregion
    }
}
