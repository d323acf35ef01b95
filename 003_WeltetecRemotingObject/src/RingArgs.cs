using System;

namespace Weltetec.Remoting.Object
{
    /// <summary>
    /// Every member throws, so this cannot yet be broadcast or read.
    /// </summary>
    [Serializable]
    public class RingArgs : EventArgs, IRemoteMessage
    {
        #region IRemoteMessage 멤버

        public MessageType MessageType
        {
            // Reading MessageType, as BroadCaster does first, throws for this type.
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public string Message
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        #endregion
    }
}
