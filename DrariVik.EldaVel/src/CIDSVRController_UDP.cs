/*
 * Runs a UDP listener on a background thread and passes every non-empty datagram to subscribers as
 * text. The constructor starts the thread with the port string, and the thread binds a socket on
 * all IPv4 addresses, moving to the next port up if the first is taken. It then loops on
 * ReceiveFrom, raising MessageThrowEvent and then a timestamped LogEvent per message, and sends
 * failures to ErrorLogEvent. The thread and Dispose share the socket and the running flag, and
 * Dispose ends the loop by aborting the thread and closing the socket.
 */
using System;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace DrariVik.EldaVel
{
    /// <summary>
    /// UDP SERVER 
    /// </summary>
    public class CIDSVRController_UDP : IDisposable
    {
        private Thread _UDPReceive;

        /// <summary>
        /// Loop condition for the receive thread, cleared by Dispose and by the general error path.
        /// </summary>
        private bool _isThreading = true;

        /// <summary>
        /// Created and bound on the worker thread, so it stays null until that thread gets there;
        /// Dispose checks for null before closing it.
        /// </summary>
        private Socket _Socket;

        /// <summary>
        /// 소켓 LOG Event
        /// </summary>
        public event SocketLogHandler LogEvent;
        /// <summary>
        /// ERROR LOG Event
        /// </summary>
        public event ErrorLogHandler ErrorLogEvent;
        /// <summary>
        /// 메시지 Publish Event
        /// </summary>
        public event MessageThrowHandler MessageThrowEvent;
        /// <summary>
        /// 생성자
        /// </summary>
        public CIDSVRController_UDP(string sServerUDPPort)
        {
            // The thread starts before the constructor returns, so anything it raises before the
            // caller attaches handlers reaches no subscriber; the port is parsed only on that
            // thread, so a bad port never throws here.
            _isThreading = true;

            try
            {
                _UDPReceive = new Thread(new ParameterizedThreadStart(UDPReceive));
                _UDPReceive.Start(sServerUDPPort);
            }
            catch (Exception)
            {
            }
        }

        private void SocketLogPublish(object sender, SocketLogEventArgs e)
        {
            // An event with no subscribers is null, hence the check; handlers run on the receive
            // thread.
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

        private void MessageThrowPublish(object sender, MessageThrowArgs e)
        {
            if (MessageThrowEvent != null)
            {
                MessageThrowEvent(sender, e);
            }
        }

    /// <summary>
    /// UDP Data Receive Process
    /// </summary>
    /// <param name="sPort"></param>
        private void UDPReceive(object sPort)
        {
            IPEndPoint localEndPoint;
            Byte[] rawData;
            EndPoint remoteEndPoint;
            int nSize;
            string sMsg, sLog, sErrorMsg;

            try
            {
                // A port such as "70000" passes Int32.Parse but makes IPEndPoint throw; that and a
                // non-numeric port end in the general Exception handler.
                localEndPoint = new IPEndPoint(IPAddress.Any, Int32.Parse(sPort.ToString()));

                _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    _Socket.Bind(localEndPoint);
                }
                catch (SocketException se)
                {
                    // Only an occupied port is retried, once, on the next number: 5000 becomes
                    // 5001. If that bind fails too, the SocketException leaves through the outer
                    // handler.
                    if (se.SocketErrorCode == SocketError.AddressAlreadyInUse)
                    {
                        localEndPoint = new IPEndPoint(IPAddress.Any, Int32.Parse(sPort.ToString()) + 1);
                        _Socket.Bind(localEndPoint);
                    }
                    else
                    {
                        throw se;
                    }
                }
                
                // ReceiveFrom needs a starting endpoint of the same address family; each call
                // overwrites it with the sender's address.
                remoteEndPoint = localEndPoint;
 
                while(_isThreading)
                {
                    rawData = new Byte[1024];
                    // Blocks until a datagram arrives, so clearing _isThreading alone does not end
                    // the loop; Dispose closes the socket or aborts the thread. A datagram longer
                    // than 1024 bytes or a reset is reported, and the next datagram is awaited.
                    try
                    {
                        nSize = _Socket.ReceiveFrom(rawData, ref remoteEndPoint);
                    }
                    catch (SocketException se)
                    {
                        if (se.SocketErrorCode != SocketError.MessageSize && se.SocketErrorCode != SocketError.ConnectionReset)
                        {
                            throw;
                        }
                        ErrorLogPublish(this, new ErrorLogEventArgs(string.Format("UDP Data Receive 에러, 원인 : {0}\r\n", se.Message)));
                        continue;
                    }
                    // Only the first nSize bytes are decoded; a zero-length datagram gives an
                    // empty string and is skipped below.
                    sMsg = Encoding.Default.GetString(rawData, 0, nSize);
                    if (sMsg.Length > 0)
                    {
                        //수신된 메시지 처리
                        MessageThrowPublish(this, new MessageThrowArgs(sMsg));

                        sLog = string.Format("[SVR:{0}]  {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), sMsg);
                        SocketLogPublish(this, new SocketLogEventArgs(sLog));
                    }
                }
            }
            catch (ThreadAbortException)
            {
                if (_Socket != null)
                {
                    _Socket.Close();
                }
            }
            catch (SocketException se)
            {
                sErrorMsg = string.Format("UDP Data Receive 에러, 원인 : {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), se.Message);
                ErrorLogPublish(this, new ErrorLogEventArgs(sErrorMsg));
            }
            catch (Exception e)
            {
                _isThreading = false;
                if (_Socket != null)
                {
                    _Socket.Close();
                }

                sErrorMsg = string.Format("[{0}]  [CIDSVRController] UDP Data Receive 에러, 원인 : {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), e.Message);
                ErrorLogPublish(this, new ErrorLogEventArgs(sErrorMsg));
            }
        }


        /// <summary>
        /// CLOSE 후 리소스 정리
        /// </summary>
        #region Dispose
        public void Dispose()
        {
            try
            {
                // A thread blocked in ReceiveFrom does not see the flag, so Dispose waits at most
                // 1 ms, aborts the thread, then closes the socket; exceptions here are reported
                // through ErrorLogEvent, not thrown.
                _isThreading = false;
                if (null != _UDPReceive)
                {
                    _UDPReceive.Join(1);
                    _UDPReceive.Abort();
                }

                if (null != _Socket)
                {
                    _Socket.Close();
                }
            }
            catch (Exception e)
            {
                string sErrorMsg = string.Format("[{0}]  [CIDSVRController] Dispose 에러, 원인 : {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), e.Message);
                ErrorLogPublish(this, new ErrorLogEventArgs(sErrorMsg));
            }
        } 
        #endregion
    }
}
