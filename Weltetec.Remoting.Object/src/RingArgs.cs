using System;

namespace Weltetec.Remoting.Object
{
    /// <summary>
    /// Ring notice sent by value to clients when a phone rings.
    /// </summary>
    [Serializable]
    public class RingArgs : EventArgs, IRemoteMessage
    {
        #region private_member
        private string _message;
        #endregion

        #region IRemoteMessage 멤버

        public MessageType MessageType
        {
            get { return MessageType.Ring; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        #endregion
    }
}
