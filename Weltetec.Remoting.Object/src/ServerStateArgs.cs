/*
 * Serializable server-state notice wrapping a ServerStateType, open or close, with optional
 * one-line text tagged MessageType.ServerState.
 */
using System;

namespace Weltetec.Remoting.Object
{
    [Serializable]
    public class ServerStateArgs : EventArgs,IRemoteMessage
    {
        #region private_member
        private string _message;
        private ServerStateType _serverState;
        #endregion

        #region public_member
        public ServerStateType ServerState
        {
            get { return _serverState; }
        }
        #endregion

        #region IRemoteMessage 멤버
        public MessageType MessageType
        {
            get { return MessageType.ServerState; }
        }
        public string Message
        {
            get { return _message; }
            // Strips CR and LF to keep the text on one line; null input throws.
            set { _message = value.Replace("\r", "").Replace("\n", "");}
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Message stays null here and prints empty in ToString.
        /// </summary>
        public ServerStateArgs(ServerStateType serverState)
        {           
            _serverState = serverState;            
        }

        public ServerStateArgs(ServerStateType serverState,string message)
        {
            _serverState = serverState;
            _message = message.Replace("\r", "").Replace("\n", "");
        }
        #endregion

        /// <summary>
        /// Stamps the current time at formatting, so repeated calls differ; for example a closed
        /// server with message stop prints its bracketed time, then Type : ServerState, State :
        /// ServerClose, Message : stop.
        /// </summary>
        public override string ToString()
        {
            //\r\n을 포함하지 않는다.
            return string.Format("[{0}] Type : {1}, State : {2}, Message : {3}\r\n", DateTime.Now.ToString(), this.MessageType, _serverState, _message);
        }
    }
}
