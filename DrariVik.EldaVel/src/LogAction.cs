/*
 * Writes one log entry as soon as an instance is constructed; there is nothing to call afterwards.
 * The entry goes through a FileLogWriter rooted at PlainCIDGlobalArgs.LogPath, into a child folder
 * named for the current year and month.
 */
namespace DrariVik.EldaVel
{
    using System;

	/// <summary>
	/// LogAction 에 대한 요약 설명입니다.
	/// </summary>
	internal class LogAction
	{
		#region Private Fields
		private string _Message;
		private string _Logtype;
        private string _Error;
        /// <summary>
        /// Each instance builds its own writer from the log path as it stands at creation time.
        /// </summary>
        private FileLogWriter _logWriter = new FileLogWriter(PlainCIDGlobalArgs.LogPath);
		#endregion
		
		#region Log Writer
		public LogAction(string msg, string logType)
		{
			_Message = msg;
			_Logtype = logType;

            string logText = string.Empty;

            _logWriter.CreateDateTimeFolder = false;
            _logWriter.ChildFolder = DateTime.Now.ToString("yyyyMM");

            logText = _Message;   

            _logWriter.LogWrite(_Logtype, logText);
		}

        public LogAction(string msg, string logType, string err)
		{
			_Message = msg;
			_Logtype = logType;
            _Error = err;

            string logText = string.Empty;

            _logWriter.CreateDateTimeFolder = false;
            _logWriter.ChildFolder = DateTime.Now.ToString("yyyyMM");

            // Example: message "start" with error "timeout" is written as "start/timeout".
            logText = _Message + "/" + _Error;

            _logWriter.LogWrite(_Logtype, logText);
		}
        #endregion
    }
}
