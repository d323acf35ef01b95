using System;

namespace Weltetec.Remoting.Object
{
    /// <summary>
    /// Contract a client uses on the server object to subscribe, unsubscribe and broadcast.
    /// </summary>
    public interface IBroadCaster : IDisposable
    {
        /// <summary>
        /// 메세지를 전파한다.
        /// </summary>
        void BroadCastMessage(IRemoteMessage Message);
        /// <summary>
        /// 서버에 클라이언트를 등록(구독)
        /// </summary>
        void RegisterClient(BroadCastEventWrapper ew);
        /// <summary>
        /// 서버에서 클라이언트 해제
        /// </summary>
        void ReleaseClient(BroadCastEventWrapper ew);
        /// <summary>
        /// 서버의 모든 클라이언트 삭제
        /// </summary>
        void ReleaseAllClient();
        /// <summary>
        /// 클라이언트에게 전달할 이벤트
        /// </summary>
        event MessageArrivedHandler MessageArrived;
    }
}
