using System;

namespace Weltetec.Remoting.Object
{
    /// <summary>
    /// Server-side hub for .NET Remoting clients: each client's wrapper subscribes to
    /// MessageArrived, and ServerMessageArrived carries log lines back to the hosting server.
    /// </summary>
    public class BroadCaster : MarshalByRefObject, IBroadCaster
    {
        /// <summary>
        /// Static, so one server handler sees log lines from every BroadCaster instance.
        /// </summary>
        public static event ServerMessageArrivedHandler ServerMessageArrived;
        public event MessageArrivedHandler MessageArrived;

        /// <summary>
        /// Signature of MessageSendByAsync, so BeginInvoke can run one client's delivery on a
        /// thread-pool thread.
        /// </summary>
        private delegate void AsyncMessageSendHandler(MessageArrivedHandler handler, IRemoteMessage message, string messageID);
        #region IDisposable Members

        void IDisposable.Dispose()
        {
            
        }

        #endregion
      
        /// <summary>
        /// 클라이언트 등록(이벤트 핸들러에 클라이언트 이벤트 메서드를 등록)
        /// </summary>
        public void RegisterClient(BroadCastEventWrapper ew)
        {
            // The handler targets the client's wrapper, so invoking it makes a remoting call back
            // into that client.
            MessageArrived += new MessageArrivedHandler(ew.LocalMessageArrivedPublish);
            SafeInvokeServerMessageSend(new ServerMessage("ClientState", "Listener Open, IP : " + ew.LocalIP));
        }

 

        /// <summary>
        /// 클라이언트 해제(이벤트 핸들러에서 클라이언트 이벤트 메서드를 제거)
        /// </summary>
        public void ReleaseClient(BroadCastEventWrapper ew)
        {
            // Removal works because delegate equality compares target and method, so a new
            // delegate for the same wrapper matches the one added.
            MessageArrived -= new MessageArrivedHandler(ew.LocalMessageArrivedPublish);
            SafeInvokeServerMessageSend(new ServerMessage("ClientState", "Listener Close"));
        }
        /// <summary>
        /// 등록된 모든 클라이언트에게 메세지 전송
        /// </summary>
        void IBroadCaster.BroadCastMessage(IRemoteMessage Message)
        {
            SafeInvokeMessageSend(Message);
        }

        /// <summary>
        /// 비동기로 메세지를 전송한다.
        /// </summary>
        private void SafeInvokeMessageSend(IRemoteMessage Message)
        {
            // ClientState messages only go to the server log and are never broadcast to clients.
            if (Message.MessageType == MessageType.ClientState)
            {
                ClientStateArgs clientStateArgs = Message as ClientStateArgs;
                if (clientStateArgs != null)
                {
                    SafeInvokeServerMessageSend(new ServerMessage("ClientState", string.Format("{0}", clientStateArgs.ClientState)));
                    return;
                }
            }

            // Null means no client is subscribed, and the message is dropped without a log line.
            // The list is read once, since a failed delivery may remove the last client meanwhile.
            MessageArrivedHandler clients = MessageArrived;
            if (clients != null)
            {                
                // Millisecond timestamp that ties the start, per-client and error log lines of one
                // broadcast together, e.g. 20240101093005123.
                string messageID = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                SafeInvokeServerMessageSend(new ServerMessage(string.Format("원격 메세지({0}) 전송 시작", messageID), string.Format("등록된 클라이언트 수 : {0}명, {1}", clients.GetInvocationList().Length, Message.ToString())));
                
                MessageArrivedHandler mh = null;
                AsyncMessageSendHandler ams = null;
                // Each subscriber gets its own asynchronous call, so a slow or dead client does
                // not hold up the rest or the caller.
                foreach (Delegate d in clients.GetInvocationList())
                {
                    mh = d as MessageArrivedHandler;
                  
                    ams = new AsyncMessageSendHandler(this.MessageSendByAsync);
                    // EndInvoke is never called; any exception is handled inside
                    // MessageSendByAsync.
                    ams.BeginInvoke(mh, Message, messageID, null, ams);

                }
            }
        }

        /// <summary>
        /// delegate의 BeginInvoke method에 의해 비동기로 실행되는 메서드.
        /// 메세지를 전송한 후 클라이언트의 IP를 취득하여 서버에 상태 메세지를 보낸다.
        /// </summary>
        private void MessageSendByAsync(MessageArrivedHandler handler, IRemoteMessage message, string messageID)
        {
            try
            {
                // Throws when the client process is gone, which sends control to the catch below.
                handler.Invoke(this, message);

                string clientIP = "";
                // Target is the wrapper only when the handler was added through RegisterClient;
                // otherwise the IP stays empty.
                BroadCastEventWrapper bew = handler.Target as BroadCastEventWrapper;
                if (bew != null)
                {
                    clientIP = bew.LocalIP;
                }
                SafeInvokeServerMessageSend(new ServerMessage(string.Format("원격 메세지({0}) 전송", messageID), string.Format("클라이언트({0})에게 메세지가 전송되었습니다.", clientIP)));
            }
            catch (Exception)
            {
                // A failed delivery unsubscribes that client, so later broadcasts skip it.
                MessageArrived -= handler;
                SafeInvokeServerMessageSend(new ServerMessage(string.Format("원격 메세지({0}) 전송 에러", messageID), "클라이언트가 Close(원격객체 해제)를 하지 않고, 종료했습니다. 해당 클라이언트가 제거되었습니다."));
            }
        }


        /// <summary>
        /// 모든 클라이언트 해제(이벤트 핸들러에서 모든 클라이언트 이벤트 메서드를 제거)
        /// </summary>
        public void ReleaseAllClient()
        {
            MessageArrivedHandler clients = MessageArrived;
            if (clients != null)
            {
                MessageArrivedHandler singleDelegate = null;
                // GetInvocationList returns a copy, so removing from the event inside the loop is
                // allowed.
                foreach (Delegate d in clients.GetInvocationList())
                {
                    singleDelegate = d as MessageArrivedHandler;
                    MessageArrived -= singleDelegate;
                }
            }
            // Logged even when there were no clients to remove.
            SafeInvokeServerMessageSend(new ServerMessage("클라이언트 Clear", "모든 클라이언트 삭제"));
        }
     
        /// <summary>
        /// 서버 로그를 보낸다
        /// </summary>
        private void SafeInvokeServerMessageSend(ServerMessage message)
        {
            if (ServerMessageArrived != null)
            {
                ServerMessageArrived(message);
            }
        }

        /// <summary>
        /// Null lease means this singleton never expires while clients hold references to it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }  
}
