/*
 * Delegate signatures and enumerations shared by server and clients: ServerMessageArrivedHandler
 * carries log entries to the host, MessageArrivedHandler carries payloads to clients, and the
 * enums tag states and payload kinds.
 */
using System;

namespace Weltetec.Remoting.Object
{
    public delegate void ServerMessageArrivedHandler(ServerMessage e);
    public delegate void MessageArrivedHandler(object sender, IRemoteMessage Message);   
    
    /// <summary>
    /// 서버상태 유형
    /// </summary>
    public enum ServerStateType
    {
        ServerOpen,
        ServerClose
    }

    public enum ClientStateType
    {
        RegisterChannel,
        UnRegisterChannel,
        RegisterChannelFail,
        UnRegisterChannelFail,
        ListenerOpen,
        ListenerClose,
        ListenerOpenFail,
        ListenerCloseFail,
        TalkerOpen,
        TalkerClose,
        TalkerOpenFail,
        TalkerCloseFail,
        MessageSendFail
    }

    /// <summary>
    /// 서버에서 클아이언트에 전달할 메세지의 유형을 나타낸다.(클라이언트에서 Event Decentralize할때 사용)
    /// </summary>
    [Serializable]
    public enum MessageType
    {
        /// <summary>
        /// Each payload class returns one fixed member, for example TestMessageArgs returns Test
        /// and HookArgs returns Hook.
        /// </summary>
        Test,
        CallerID,
        ClientState,
        ServerState,
        Hook,
        Ring
    }
}
