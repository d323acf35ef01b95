/*
 * Event data carrying one message text for MessageThrowEvent: a whole brace-wrapped frame from the
 * TCP controllers, or the built caller-ID line from the SKT controller.
 */
using System;

namespace DrariVik.EldaVel
{
    public class MessageThrowArgs : EventArgs    
    {
        #region Process Field

        private string _Message;

        #endregion

        #region Process Porperty

        /// <summary>
        /// Property Message
        /// </summary>
        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }        

        #endregion

        #region Construct

        public MessageThrowArgs(string sMsg)
        {
            this._Message = sMsg;
        }

        #endregion
    }
}
