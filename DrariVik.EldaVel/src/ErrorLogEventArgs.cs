/*
 * Event data holding one error text, built by the controllers before they raise ErrorLogEvent.
 */
namespace DrariVik.EldaVel
{
    using System;

	public class ErrorLogEventArgs : EventArgs    
	{
		#region Process Field

		private string _message;

		#endregion

		#region Process Porperty

		public string Message
		{
			get { return _message; }
			set { _message = value; }
		}

		#endregion

		#region Construct

		public ErrorLogEventArgs(string sMessage)
		{
			this._message = sMessage;
		}

		#endregion
	}
}
