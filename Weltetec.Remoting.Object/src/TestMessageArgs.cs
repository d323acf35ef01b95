/*
 * Serializable test payload carrying only free text under MessageType.Test, without the line-break
 * stripping the state messages apply.
 */
using System;

namespace Weltetec.Remoting.Object
{
    /// <summary>
    /// 클라이언트가 서버로 메세지를 전송하거나 서버가 클라이언트로 메세지를 전송할 경우 사용하는 메세지 클래스
    /// </summary>
    [Serializable]
    public class TestMessageArgs : EventArgs,IRemoteMessage
    {
        #region private_member
        private string _message;
        #endregion        

        #region IRemoteMessage 멤버
        public MessageType MessageType
        {
            get { return MessageType.Test; }
        }
        
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        #endregion        

        #region Constructor
        public TestMessageArgs(string message)         
        {         
            // Stored as given, including null or embedded line breaks.
            _message = message;
        }
       
        #endregion

        public override string ToString()
        {
            // No timestamp is added; for message hi the result is MessageType : Test, Message : hi
            // followed by CR and LF.
            return string.Format("MessageType : {0}, Message : {1}\r\n", this.MessageType, _message);
        }

    }
}
