/*
 * Client-side relay passed by reference to the broadcaster. BroadCaster.RegisterClient subscribes
 * LocalMessageArrivedPublish to the server event, so each broadcast calls back into this object,
 * which raises it again as LocalMessageArrived for local handlers. The host's first resolved
 * address is captured once at construction, and Dispose detaches every local handler.
 */
using System;
using System.Net;

namespace Weltetec.Remoting.Object
{
    public class BroadCastEventWrapper : MarshalByRefObject,IDisposable
    {
        #region private_member
        private string _localIP;
        #endregion

        #region public_member
        public string LocalIP
        {
            get { return _localIP; }
        }
        #endregion

        #region Publish Event
        public event MessageArrivedHandler LocalMessageArrived;
        #endregion

        /// <summary>
        /// 생성자
        /// </summary>
        public BroadCastEventWrapper()
        {
            // Assigns IP
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            // When DNS returns no addresses, LocalIP stays null, and the broadcaster's log lines
            // then show an empty client IP.
            if (host.AddressList.Length > 0)
            {
                _localIP = host.AddressList[0].ToString();
            }
        }

        #region Publish Method
        public void LocalMessageArrivedPublish(object sender, IRemoteMessage Message)
        {
            if (LocalMessageArrived != null)
            {
                LocalMessageArrived(sender, Message);
            }
        }
        #endregion

        /// <summary>
        /// Returning null gives the remoting lease no expiry, so the server can keep calling back
        /// for as long as the process lives.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region IDisposable 멤버

        public void Dispose()
        {
            //이벤트에 등록된 메서드를 제거한다.(서버에서 관리)
            if (LocalMessageArrived != null)
            {
                foreach (Delegate d in LocalMessageArrived.GetInvocationList())
                {
                    LocalMessageArrived -= (d as MessageArrivedHandler);
                }
            }
            LocalMessageArrived = null;            
        }

        #endregion
    }
}
