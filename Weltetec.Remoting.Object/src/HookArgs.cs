/*
 * Serializable hook-state notice holding a hook flag, a capture time and free text, tagged as
 * MessageType.Hook for routing.
 */
using System;

namespace Weltetec.Remoting.Object
{
    [Serializable]
    public class HookArgs : EventArgs, IRemoteMessage
    {
        #region private_member
        private string _message;
        private bool _hookState;
        private DateTime _catchDate;
        #endregion 

        #region public_member
        public bool HookState
        {
            get { return _hookState; }
            set { _hookState = value; }
        }

        public DateTime CatchDate
        {
            get { return _catchDate; }
            set { _catchDate = value; }
        }
        #endregion

        #region IRemoteMessage 멤버
        /// <summary>
        /// Held in a field but never reassigned in this class, so every instance reports Hook.
        /// </summary>
        private MessageType _messageType = MessageType.Hook;
        public MessageType MessageType
        {
            get { return _messageType; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public override string ToString()
        {
            // Reads the fields directly; CatchDate prints as DateTime.MinValue when it was never
            // set.
            return string.Format("MessageType : {0}, HookState : {1}, Message : {2}, CatchDate : {3}", _messageType , _hookState , _message ,_catchDate);
        }
        #endregion
    }
}
