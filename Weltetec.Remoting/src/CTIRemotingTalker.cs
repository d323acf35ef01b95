using System;
using Weltetec.Remoting.Object;
using System.Threading;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;


namespace Weltetec.Remoting
{
    /// <summary>
    /// 리모팅 원격 객체에 메시지를보내는 클래스<para>
    /// 이 클래스를 사용하기 위해선 다음 파일을 추가한 프로젝트어야 합니다.
    /// CTIServer.dll, RemotingObject.dll, System.dll, System.Runtime.Remoting.dll
    /// </para>
    /// </summary>
    public class CTIRemotingTalker : IDisposable
    {
        #region 변수선언
        //원격 객체에 접속하기 위한 스레드 
        private Thread talkerThread;
        //원격 객체
        private IBroadCaster _remoteServer;
        #endregion

        #region public
        /// <summary>
        /// 현재 접속 여부
        /// </summary>
        public bool IsOpen
        {
            // Becomes true as soon as GetTalkerObject assigns the proxy, before the first
            // broadcast has reached the server.
            get
            {
                if (_remoteServer != null)
                {
                    return true;
                }
                return false;
            }
        }
        #region 이벤트 등록
        /// <summary>
        /// 리모팅 상태 콜백
        /// </summary>
        public event RemoteStateHandler RemoteState;
        #endregion

        #region 이벤트 실행
        /// <summary>
        /// 안전하게 RemoteState 이벤트 발생시키기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SafeInvokeRemoteState(object sender, IRemoteMessage e)
        {
            if (e is ClientStateArgs)
            {
                if (RemoteState != null)
                {
                    RemoteState(sender, (ClientStateArgs)e);
                }
            }
        }
        #endregion

        #region 원격 객체에 접속
        /// <summary>
        /// 리모팅 서버의 원격 객체에 접속
        /// <para>
        /// 원격 객체에 접속하기 위해 객체 URL이 필요하다.
        /// tcp://host:port/CTIServer
        /// </para>
        /// </summary>
        /// <param name="host">리모팅 서버가 구동중인 Host</param>
        /// <param name="port">리모팅 서버가 구동중인 Port</param>
        public void Open(string host, int port)
        {
            // Clears any earlier proxy and stops a pending fetch, so a new Open always starts from
            // a closed state.
            Dispose();
            TalkerThreadKill();
            this.talkerThread = new Thread(new ParameterizedThreadStart(GetTalkerObject));
            UriBuilder uriBuilder = null;
            try
            {
                uriBuilder = new UriBuilder("tcp", host, port, "CTIServer");
            }
            catch (Exception)
            {
                SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.TalkerOpenFail, "host와 port를 인식할 수 없습니다."));
                return;
            }
            // Open returns at once. TalkerOpen or TalkerOpenFail arrives later through
            // RemoteState.
            this.talkerThread.Start(uriBuilder.Uri);
        }
        /// <summary>
        /// 원격 객체에 대한 연결 종료
        /// </summary>
        public void Close()
        {
            Dispose();
            // Raised even when nothing was open.
            SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.TalkerClose));
        }
        #endregion

        #region 메시지 전송 함수 모음

        /// <summary>
        /// 테스트 메시지를 리모팅 서버로 전송
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args">테스트 메시지 인수</param>
        public void TestMessageSend(object sender, TestMessageArgs args)
        {
            MessageSend(sender, args);
        }

        /// <summary>
        /// 발신 전화번호 통보 메시지를 리모팅 서버로 전송
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args">발신 전화번호 통보 메시지 인수</param>
        public void CallerIDMessageSend(object sender, CallerIDArgs args)
        {
            MessageSend(sender, args);
        }
        #endregion

        #endregion

        #region private

        #region 원격 객체 전송 메시지 처리부
        /// <summary>
        /// 원격 객체에 메시지 전송
        /// <para>
        /// 원격 객체에 연결되어 있지 않을경우 예외 메시지 전송
        /// </para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        private void MessageSend(object sender, IRemoteMessage message)
        {
            try
            {
                // A send before the open thread has set the proxy, or after Close, ends here.
                if (this._remoteServer == null)
                {
                    throw new Exception("원격 서버가 열려있지않습니다.");
                }
                _remoteServer.BroadCastMessage(message);
            }
            catch (Exception E)
            {
                // Send failures never reach the caller and are reported only as MessageSendFail.
                SafeInvokeRemoteState(
                    this,
                    new ClientStateArgs(
                    ClientStateType.MessageSendFail,
                    "원인 : " + E.Message
                    ));
            }
        }
        #endregion

        #region 원격 객체 접속 스레드 컨트롤 부
        /// <summary>
        /// 원격 객체 접속 스레드 죽이기
        /// </summary>
        private void TalkerThreadKill()
        {
            if (this.talkerThread != null)
            {
                this.talkerThread.Abort();
                this.talkerThread = null;
            }
        }
        /// <summary>
        /// 원격 객체 가져옴
        /// </summary>
        /// <param name="uriObject">원격 객체의 URL</param>
        private void GetTalkerObject(object uriObject)
        {
            Uri uri = (Uri)uriObject;
            try
            {
                // Activator.GetObject does not contact the server. The broadcast on the next line
                // is the first remote call and shows whether the server is reachable.
                _remoteServer = (IBroadCaster)Activator.GetObject(typeof(IBroadCaster), uri.AbsoluteUri);
                // Listeners registered at the server are told a talker has connected, before the
                // local TalkerOpen event.
                _remoteServer.BroadCastMessage(new ClientStateArgs(ClientStateType.TalkerOpen));
                SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.TalkerOpen));
            }
            catch (Exception E)
            {
                // Clears the proxy so IsOpen returns false after a failed open.
                Dispose();
                SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.TalkerOpenFail, E.Message));
            }
            this.TalkerThreadKill();
        }
        #endregion

        #endregion

        #region 클래스 리소스
        /// <summary>
        /// 리모팅 원격 객체 연결 종료
        /// </summary>
        public void Dispose()
        {
            if (_remoteServer != null)
            {
                try
                {
                    // The proxy call goes to the server and may throw when the server is gone. The
                    // exception is ignored so the reference is cleared anyway.
                    _remoteServer.Dispose();
                }
                catch (Exception) { }
                _remoteServer = null;
            }
        }
        #endregion
    }
}
