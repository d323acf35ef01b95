/*
 * Serializable caller-ID notice sent to clients by value. It carries port, caller ID, phone number
 * and capture time as freely settable fields, and always reports MessageType.CallerID so receivers
 * can route it.
 */
using System;

namespace Weltetec.Remoting.Object
{
    /// <summary>
    /// 서버가 클라이언트로 전송하는 메세지 클래스
    /// </summary>
    [Serializable]
    public class CallerIDArgs : EventArgs,IRemoteMessage
    {
        #region private_member
        private string _message;
        private string _portNo;
        private string _callerID;
        private string _phoneNo;
        private DateTime _catchDate;
        #endregion        

        #region public_member
        public string PortNo
        {
            get { return _portNo; }
            set { _portNo = value; }
        }
        public string CallerID
        {
            get { return _callerID; }
            set { _callerID = value; }
        }
        public string PhoneNo
        {
            get { return _phoneNo; }
            set { _phoneNo = value; }
        }
        public DateTime CatchDate
        {
            get { return _catchDate; }
            set { _catchDate = value; }
        }
        #endregion
        #region IRemoteMessage 멤버
        public MessageType MessageType
        {
            // Computed rather than stored, with no setter, so the tag always matches this class.
            get { return MessageType.CallerID; }
        }
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        #endregion

        public override string ToString()
        {
            // Message is left out of this text, and CatchDate is printed in the current culture's
            // default DateTime format.
            return string.Format("MessageType : {0}, PortNo : {1}, CallerID : {2}, PhoneNo : {3}, CatchDate : {4}", this.MessageType, PortNo, CallerID, PhoneNo, CatchDate);
        }
    }
}
