using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using System.Runtime.Serialization.Formatters;
using Weltetec.Remoting.Object;

namespace Weltetec.Remoting
{
    /// <summary>
    /// 테스트 메시지 콜백
    /// </summary>
    public delegate void TestMessageArrivedHandler(object sender, TestMessageArgs e);
    /// <summary>
    /// 발신 전화번호 통보 메시지 콜백
    /// </summary>
    public delegate void CallerIDArrivedHandler(object sender, CallerIDArgs e);
    /// <summary>
    /// 리모팅 상태 콜백
    /// </summary>
    public delegate void RemoteStateHandler(object sender, ClientStateArgs e);
    /// <summary>
    /// 서버 상태 콜백
    /// </summary>
    public delegate void ServerStateHandler(object sender, ServerStateArgs e);
    /// <summary>
    /// 전화 벨 콜백
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void RingHandler(object sender, RingArgs e);

    /// <summary>
    /// 원격 객체 열기 상태
    /// </summary>
    public enum OpenState : int
    {
        Open = 0,
        Opening = 1,
        Close = 2,
    }

    /// <summary>
    /// 리모팅 서버 쪽에서 메시지를보내면 해당 인수를 받아 이벤트에 등록된 사용자 정의 함수를 실행하는 클래스
    /// <para>
    /// 이 클래스를 사용하기 위해선 다음 파일을 추가한 프로젝트어야 합니다.
    /// CTIServer.dll, RemotingObject.dll, System.dll, System.Runtime.Remoting.dll
    /// </para>
    /// </summary>
    public class CTIRemotingListener : IDisposable
    {
        #region 변수선언

        /// <summary>
        /// 리모팅시 사용되는 channel명
        /// <para>
        /// CTIServer.dll이 리모팅 서버로 사용될때 해당 채널명이 필요합니다.
        /// </para>
        /// </summary>
        public const string ChannelName = "CTIServerChannel";
        //리모팅 서버에서 가져온 원격 객체
        private IBroadCaster _remoteListener;
        //원격 객체에서의 이벤트 wrapper
        private BroadCastEventWrapper _remoteEventWrapper;
        //원격 객체를 가져오는 스레드
        private Thread openThread;
        //원격 객체를 가져와 리모팅을 실행중인지 확인하는 변수
        private bool _isOpening = false;
        #endregion

        #region public

        #region 이벤트 등록
        /// <summary>
        /// 리모팅 서버에서 테스트 메시지 발생시점
        /// </summary>
        public event TestMessageArrivedHandler TestMessageArrived;
        /// <summary>
        /// 리모팅 서버에서 전화가 왔을때 발신 전화번호를 보내는 시점
        /// </summary>
        public event CallerIDArrivedHandler CallerIDArrived;
        /// <summary>
        /// 리모팅 상태 변화 시점
        /// </summary>
        public event RemoteStateHandler RemoteState;
        /// <summary>
        /// 리모팅 서버 상태 변화 시점
        /// </summary>
        public event ServerStateHandler ServerState;
        /// <summary>
        /// 리모팅 서버에서 전화가 왔을때
        /// </summary>
        public event RingHandler Ring;
        #endregion

        #region 이벤트 실행
        /// <summary>
        /// 안전하게 TestMessageArrived 이벤트 발생시키기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SafeInvokeTestMessageArrived(object sender, IRemoteMessage e)
        {
            // A message whose object is not a TestMessageArgs is dropped, even if its MessageType
            // says Test.
            if (e is TestMessageArgs)
            {
                if (TestMessageArrived != null)
                {
                    TestMessageArrived(sender, (TestMessageArgs)e);
                }
            }
        }
        private void SafeInvokeCallerIDArrived(object sender, IRemoteMessage e)
        {
            if (e is CallerIDArgs)
            {
                if (CallerIDArrived != null)
                {
                    CallerIDArrived(sender, (CallerIDArgs)e);
                }
            }
        }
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
        /// <summary>
        /// 안전하게 ServerState 이벤트 발생시키기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SafeInvokeServerState(object sender, IRemoteMessage e)
        {
            if (e is ServerStateArgs)
            {
                if (ServerState != null)
                {
                    ServerState(sender, (ServerStateArgs)e);
                }
            }
        }
        private void SafeInvokeRing(object sender, IRemoteMessage e)
        {
            if (e is RingArgs)
            {
                if (Ring != null)
                {
                    Ring(sender, (RingArgs)e);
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
            // An open listener is closed first, so that its channel and its registration at the
            // server are released before the new open registers them again.
            if (IsOpen == OpenState.Open)
            {
                Close();
            }
            // Stops any fetch still pending from an earlier call, so two open attempts do not run
            // side by side.
            OpenThreadKill();
            this.openThread = new Thread(new ParameterizedThreadStart(GetOpenObject));
            UriBuilder uriBuilder = null;
            try
            {
                uriBuilder = new UriBuilder("tcp", host, port, "CTIServer");
            }
            catch (Exception)
            {
                // A bad address is reported through RemoteState, not thrown. The thread is never
                // started, so the state stays Close.
                SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.ListenerOpenFail, "host와 port를 인식할 수 없습니다."));
                return;
            }
            // Open returns at once. Success or failure arrives later as RemoteState events raised
            // on the open thread.
            this.openThread.Start(uriBuilder.Uri);
        }
        /// <summary>
        /// 원격 객체와의 리모팅 연결 종료
        /// </summary>
        public void Close()
        {
            try
            {
                // Releases the wrapper at the server before Dispose clears it. When nothing is
                // open the field is null, so this throws and the failure is reported as
                // ListenerCloseFail.
                _remoteListener.ReleaseClient(_remoteEventWrapper);
                Dispose();
                SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.ListenerClose, "리모팅 서버에 이벤트 해제, 원격 객체 소멸"));
            }
            catch (Exception E)
            {
                SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.ListenerCloseFail, "원인 : " + E.Message));
            }
            // Runs whether or not the release succeeded, so the local channel is removed even when
            // the server cannot be reached.
            RemoveChannel();
        }
        /// <summary>
        /// 등록된 채널명을 리턴
        /// </summary>
        /// <returns>등록된 채널명</returns>
        public List<string> GetChannelNames()
        {
            List<string> list = new List<string>();
            foreach (IChannel channel in ChannelServices.RegisteredChannels)
            {
                // For example "Type : System.Runtime.Remoting.Channels.Tcp.TcpChannel, \tName :
                // CTIServerChannel".
                list.Add(string.Format("Type : {0}, \tName : {1}", channel.ToString(), channel.ChannelName));
            }
            return list;
        }
        #endregion

        #endregion

        #region private
        /// <summary>
        /// 열기의 상태 기본값은 닫힘 2
        /// <para>
        /// 객체 URL에 의해원격 객체를 가져오는 작업중일 경우 상태는 1 
        /// </para>
        /// 원격 객체를 가져와서 활성일 경우 상태는 0
        /// </summary>
        public OpenState IsOpen
        {
            get
            {
                // Opening is checked first, so IsOpen reports Opening while a fetch runs, even if
                // both fields are already set.
                if (this._isOpening)
                {
                    return OpenState.Opening;
                }
                else if (this._remoteListener != null && this._remoteEventWrapper != null)
                {
                    return OpenState.Open;
                }
                return OpenState.Close;
            }
        }
        /// <summary>
        /// 리모팅 채널 삭제시킴
        /// </summary>
        private void RemoveChannel()
        {
            // The lookup uses the fixed ChannelName, so this removes whatever channel is
            // registered under that name in the process.
            IChannel channel = ChannelServices.GetChannel(ChannelName);
            if (channel != null)
            {
                try
                {
                    ChannelServices.UnregisterChannel(channel);
                    SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.UnRegisterChannel));
                }
                catch (Exception E)
                {
                    SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.UnRegisterChannelFail, "원인 : " + E.Message));
                }
            }
            else
            {
                // Closing before any channel was registered ends up here.
                SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.UnRegisterChannelFail, "채널이 이미 삭제됬거나 생성되지 않았습니다."));
            }
        }
        /// <summary>
        /// 원격 객체를 가져오는 스레드 종료
        /// </summary>
        private void OpenThreadKill()
        {
            // Cleared first, so IsOpen stops reporting Opening even when there is no thread to
            // stop.
            this._isOpening = false;
            if (this.openThread != null)
            {
                this.openThread.Abort();
                this.openThread = null;
            }
        }
        /// <summary>
        /// 원격 객체 가져옴
        /// </summary>
        /// <param name="uriObject">원격 객체의 URL</param>
        private void GetOpenObject(object uriObject)
        {
            // From here until OpenThreadKill, IsOpen reports Opening.
            this._isOpening = true;
            Uri uri = (Uri)uriObject;
            try
            {
                IClientChannelSinkProvider sink_client = new BinaryClientFormatterSinkProvider();
                // The channel needs a receiving side because the server calls back into
                // _remoteEventWrapper.
                BinaryServerFormatterSinkProvider sink_server = new BinaryServerFormatterSinkProvider();
                sink_server.TypeFilterLevel = TypeFilterLevel.Full;
                IDictionary dicServer = new Hashtable();
                // Port 0 lets the system pick any free port for the callback side. The server
                // learns the address from the registered wrapper, not from a fixed port.
                dicServer["port"] = 0;
                dicServer["name"] = ChannelName;
                dicServer["typeFilterLevel"] = TypeFilterLevel.Full;
                TcpChannel channel = new TcpChannel(dicServer, sink_client, sink_server);
                // A channel already registered under ChannelName makes this throw, and the failure
                // is reported as RegisterChannelFail.
                ChannelServices.RegisterChannel(channel, false);
                SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.RegisterChannel));
            }
            catch (Exception E)
            {
                SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.RegisterChannelFail, "원인 : " + E.Message));
                // No channel was registered on this path, so only the fields are cleared and
                // RemoveChannel is not called.
                Dispose();
                this.OpenThreadKill();
                return;
            }
            try
            {
                // Activator.GetObject only builds a proxy and does not contact the server. An
                // unreachable server first shows up at RegisterClient.
                _remoteListener = (IBroadCaster)Activator.GetObject(typeof(IBroadCaster), uri.AbsoluteUri);
                _remoteEventWrapper = new BroadCastEventWrapper();
                // The handler is attached before RegisterClient, so a message the server sends
                // right after registration is not lost.
                _remoteEventWrapper.LocalMessageArrived += new MessageArrivedHandler(_remoteEventWrapper_MessageArrived);
                _remoteListener.RegisterClient(_remoteEventWrapper);
                SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.ListenerOpen, "원격 객체 생성, 리모팅 서버에 이벤트 등록"));
            }
            catch (Exception E)
            {
                SafeInvokeRemoteState(this, new ClientStateArgs(ClientStateType.ListenerOpenFail, E.Message));
                // The channel registered above is removed, so a later Open can register it again.
                // The fields are cleared and the state returns to Close.
                this.RemoveChannel();
                Dispose();
            }
            this.OpenThreadKill();
        }
        /// <summary>
        /// 리모팅 서버에서 온 메시지를 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="Message"></param>
        private void _remoteEventWrapper_MessageArrived(object sender, IRemoteMessage Message)
        {
            // Handlers run on whichever thread delivered the server's callback, not on the thread
            // that called Open.
            this.MessageSend(sender, Message);
        }
        /// <summary>
        /// 서버 메시지를 타입에 따라 이벤트 발생
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        private void MessageSend(object sender, IRemoteMessage message)
        {
            // A MessageType not listed here is dropped without raising any event.
            switch (message.MessageType)
            {
                case MessageType.Test:
                    {
                        SafeInvokeTestMessageArrived(sender, message);
                        break;
                    }
                case MessageType.CallerID:
                    {
                        SafeInvokeCallerIDArrived(sender, message);
                        break;
                    }
                case MessageType.ServerState:
                    {
                        SafeInvokeServerState(sender, message);
                        break;
                    }
                case MessageType.Ring:
                    {
                        SafeInvokeRing(sender, message);
                        break;
                    }
            }
        }
        #endregion

        #region 클래스 리소스
        /// <summary>
        /// 리모팅 원격 객체 연결 종료
        /// </summary>
        public void Dispose()
        {
            // Only drops the local references and does not tell the server. Close calls
            // ReleaseClient before this.
            if (_remoteListener != null)
            {
                _remoteListener = null;
            }
            if (_remoteEventWrapper != null)
            {
                _remoteEventWrapper.Dispose();
                _remoteEventWrapper = null;
            }
        }
        #endregion
    }
}
