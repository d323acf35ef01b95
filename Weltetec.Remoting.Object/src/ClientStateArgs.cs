/*
 * Serializable client-state report wrapping a ClientStateType and optional one-line text.
 * BroadCaster.SafeInvokeMessageSend checks for this type and turns it into a server log entry
 * instead of forwarding it to subscribers.
 */
using System;

namespace Weltetec.Remoting.Object
{
    [Serializable]
    public class ClientStateArgs : EventArgs,IRemoteMessage
    {
        #region private_member
        private string _message;
        private ClientStateType _clientState;
        #endregion

        #region public_member
        public ClientStateType ClientState
        {
            get { return _clientState; }
        }
        #endregion

        #region IRemoteMessage 멤버

        public MessageType MessageType
        {
            get { return MessageType.ClientState; }
        }

        public string Message
        {
            get { return _message; }
            // CR and LF are stripped so the text stays on one line; a null value throws
            // NullReferenceException.
            set { _message = value.Replace("\r","").Replace("\n",""); }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Leaves the message null, which string.Format prints as empty in ToString.
        /// </summary>
        public ClientStateArgs(ClientStateType clientState)
        {           
            _clientState = clientState;            
        }

        public ClientStateArgs(ClientStateType clientState,string message)
        {
            _clientState = clientState;            
            _message = message.Replace("\r", "").Replace("\n", "");
        }
        #endregion

        public override string ToString()
        {
            //\r\n을 포함하지 않는다.
            return string.Format("[{0}] Type : {1}, State : {2}, Message : {3}\r\n", DateTime.Now.ToString(), this.MessageType, _clientState, _message);
        }
    }
}
