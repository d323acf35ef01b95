/*
 * Contract for broadcast payloads: a read-only type tag for routing plus settable text.
 */
using System;

namespace Weltetec.Remoting.Object
{
    public interface IRemoteMessage
    {
        MessageType MessageType { get;}
        string Message{get;set;}
    }
}
