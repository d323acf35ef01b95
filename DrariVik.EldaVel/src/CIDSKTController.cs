/*
 * Listens for inbound TCP connections on a given port and turns each one into a caller-ID message.
 * The constructor starts a background thread at once and passes it the port text. That thread
 * accepts connections one at a time, reads a single block of up to 512 bytes from each, and closes
 * the connection. The text after the first two bytes is wrapped in a comma-separated line and
 * raised through MessageThrowEvent, and the full text goes to LogEvent. Dispose clears the flag,
 * aborts the thread, and closes the socket and listener.
 */
namespace DrariVik.EldaVel
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
	/// SKT Gate Controller
	/// </summary>
	public class CIDSKTController : IDisposable
	{
		#region Thread Fields

		private Thread _TCPReceive = null;        
        private TcpListener _TCPListener = null;        
        private Socket _Socket = null;

		#endregion

		#region Publish Events

        public event SocketLogHandler LogEvent;
        public event ErrorLogHandler ErrorLogEvent;
        public event MessageThrowHandler MessageThrowEvent;

		#endregion

		#region Private Fields

		/// <summary>
		/// Read only at the top of each pass, so a thread blocked in AcceptSocket does not see the
		/// change; Dispose also aborts the thread and stops the listener.
		/// </summary>
		private bool _isThreading = true;

		#endregion

		#region Construct

		/// <summary>
		/// 초기화
		/// </summary>
        /// <param name="sTCPReceivePort">TCP 포트 번호</param>
        public CIDSKTController(string sTCPReceivePort)
		{
			this._isThreading = true;

            this._TCPReceive = new Thread(new ParameterizedThreadStart(TCPReceive));
            // The port text is parsed on the receive thread, so a bad port is reported through
            // ErrorLogEvent instead of being thrown from the constructor.
            this._TCPReceive.Start(sTCPReceivePort);
        }

		#endregion

		#region Event Publish Method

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
        private void TCPReceive(object sPort)
		{
            Byte[] receiveBytes;
            
            int bytes;

            try
            {
                this._TCPListener = new TcpListener(IPAddress.Any, Int32.Parse(sPort.ToString()));
                // Up to 5 pending connections are queued while the thread is busy with the current
                // one.
                this._TCPListener.Start(5);

                while (_isThreading)
                {
                    // Each pass accepts a new connection, reads only once from it and closes it. A
                    // connection that fails is reported, and the next one is accepted.
                    receiveBytes = new Byte[512];
                    try
                    {
                        this._Socket = this._TCPListener.AcceptSocket();
                        // Only one Receive is made per connection; anything the sender writes
                        // after the first block is lost when the socket is closed.
                        bytes = _Socket.Receive(receiveBytes);
                    }
                    catch (SocketException nsEx)
                    {
                        ErrorLogPublish(this, new ErrorLogEventArgs(string.Format("TCP Data Receive 에러, 원인 : {0}\r\n", nsEx.Message)));
                        // A failed accept or read is counted as zero bytes, so the empty-text path
                        // below publishes nothing for it.
                        bytes = 0;
                    }

                    // The published text skips the first two bytes, while the logged text keeps
                    // them. Example: 12 bytes received give 10 decoded bytes; with 0 or 1 byte,
                    // Math.Max turns the count into 0 and the text is empty. Decoding uses the
                    // system default code page, not ASCII.
                    string sDestInString = Encoding.Default.GetString(receiveBytes, 2, Math.Max(bytes - 2, 0));
                    string sInString = Encoding.Default.GetString(receiveBytes, 0, bytes);
                    sDestInString = sDestInString.Trim(new char[] { '\t', '\r', '\n', '\0' });
                    sInString = sInString.Trim(new char[] { '\t', '\r', '\n', '\0' });

                    if (sDestInString.Length > 0)
                    {

                        // Example: a payload X becomes "PlainCID,0,0,", then the 17-digit local
                        // timestamp, then ",CID," and X.
                        string sDPCallerID = "PlainCID,0,0," + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ",CID," + sDestInString;

                        // CID DP Notify 호출
                        MessageThrowPublish(this, new MessageThrowArgs(sDPCallerID));

                        // Debug Mesage
                        string sLog = string.Format("[SKT:{0}]  {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), sInString);
                        SocketLogPublish(this, new SocketLogEventArgs(sLog));
                    }

                    // Closed on every pass, whether or not anything was published.
                    if (this._Socket != null)
                        this._Socket.Close();
                } //while

            }
            catch (ThreadAbortException) //쓰레드 종료
            {
                if (this._Socket != null)
                    this._Socket.Close();

                if (this._TCPListener != null)
                    this._TCPListener.Stop();
            }
            catch (SocketException nsEx) //쓰레드 종료
            {
                // Reached when the listener itself fails, for example when the port can't be
                // bound; the loop is not restarted.
                this._isThreading = false;
                if (this._TCPListener != null)
                    this._TCPListener.Stop();

                string sMsg = string.Format("TCP Data Receive 에러, 원인 : {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), nsEx.Message);
                ErrorLogPublish(this, new ErrorLogEventArgs(sMsg));
            }
            catch (Exception ex) //쓰레드 종류
            {
                this._isThreading = false;
                if (this._Socket != null)
                    this._Socket.Close();

                if (this._TCPListener != null)
                    this._TCPListener.Stop();

                string sMsg = string.Format("[{0}]  [CIDSKTController] TCP Data Receive 에러, 원인 : {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ex.Message);
                ErrorLogPublish(this, new ErrorLogEventArgs(sMsg));
            }
		}

        #endregion

        #region Dispose

        public void Dispose()
        {
            try
            {
                this._isThreading = false;
                if (this._TCPReceive != null)
                {
                    // Waits at most 1 ms for the thread to end, then aborts it.
                    this._TCPReceive.Join(1);
                    this._TCPReceive.Abort();
                }

                if (this._Socket != null)
                    this._Socket.Close();

                if (this._TCPListener != null)
                    this._TCPListener.Stop();
            }
            catch (Exception ex)
            {
                string sMsg = string.Format("[{0}]  [CIDSKTController] Dispose 에러, 원인 : {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ex.Message);
                ErrorLogPublish(this, new ErrorLogEventArgs(sMsg));
            }
        }

        #endregion
	}
}
