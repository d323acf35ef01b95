/*
 * Event data for one caller-ID capture: a port number, a device ID, the caller ID and the moment
 * of capture.
 */
namespace DrariVik.EldaVel
{
    using System;

	public class CallerIDArgs : EventArgs    
	{
		#region Process Field

		/// <summary>
		/// Remains -1 until PortNo is set, because the constructor takes no port.
		/// </summary>
		private int _portNo = -1;        
        private string _deviceID;
		private string _callerID;
        private DateTime _catchDate = DateTime.Now;

		#endregion

		#region Process Porperty

		/// <summary>
        /// Property Port No
		/// </summary>
		public int PortNo
		{
			get { return _portNo; }
			set { _portNo = value; }
		}

        /// <summary>
        /// Property DeviceID
        /// </summary>
        public string DeviceID
        {
            get { return _deviceID; }
            set { _deviceID = value; }
        }

		/// <summary>
		/// Property CallerID
		/// </summary>
		public string CallerID
		{
			get { return _callerID; }
			set { _callerID = value; }
		}

        /// <summary>
        /// Property CatchDate
        /// </summary>
        public DateTime CatchDate
        {
            get { return _catchDate; }
            set { _catchDate = value; }
        }
        #endregion

        #region Construct

        public CallerIDArgs(string sDeviceID, string sCallerID)
        {
            this._deviceID = sDeviceID;
            this._callerID = sCallerID;
            // CatchDate is therefore the construction time unless a caller sets it afterwards.
            this._catchDate = DateTime.Now;
        }

		#endregion
	}
}
