/*
 * Server-side log entry raised through BroadCaster's static ServerMessageArrived event, pairing a
 * subject with single-line text.
 */
using System;

namespace Weltetec.Remoting.Object
{
    /// <summary>
    /// 사용자 -> 서버로 메세지를 전송할 때 사용한다.
    /// </summary>
    public class ServerMessage
    {
        #region private_member
        private string _subject;
        private string _message;
        #endregion

        #region public_member
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        #endregion

        #region Constructor
        public ServerMessage(string subject, string message)
        {
            _subject = subject;
            // Only the constructor strips CR and LF; the Message setter stores text as given, and
            // a null message here throws.
            _message = message.Replace("\r", "").Replace("\n", "");
        }
        #endregion

        /// <summary>
        /// Stamps the time of formatting, not the time of creation.
        /// </summary>
        public override string ToString()
        {
            //\r\n을 포함하지 않는다.
            return string.Format("{0}, [{1}], [{2}]\r\n", DateTime.Now.ToString(), this.Subject, this.Message);
        }
    }
}
