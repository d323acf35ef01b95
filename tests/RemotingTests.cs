/*
 * Starts CTIServer.exe as a child process on a free TCP port for each test and waits for its
 * listening line, then drives a CTIRemotingListener and talkers against it. Listener states are
 * collected under a lock on their list, and OpenListener and OpenTalker return only once
 * ListenerOpen or TalkerOpen has arrived. Dispose closes the listener if it is still open and then
 * ends the server process.
 */
using System;
using System.Collections.Generic;
using Weltetec.Remoting;
using Weltetec.Remoting.Object;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The CTI server runs in another process, so every broadcast crosses the wire as it does in use.
    /// </summary>
    public class RemotingTests : IDisposable
    {
        private readonly int _port = TestSupport.FreeTcpPort();
        private readonly ChildProcess _server;
        private readonly List<ClientStateType> _listenerStates = new List<ClientStateType>();
        private readonly CTIRemotingListener _listener = new CTIRemotingListener();

        public RemotingTests()
        {
            _server = new ChildProcess("CTIServer.exe", _port.ToString());
            Assert.True(_server.WaitFor("CTIServer listening"));
            _listener.RemoteState += (sender, e) => { lock (_listenerStates) _listenerStates.Add(e.ClientState); };
        }

        public void Dispose()
        {
            // Some tests close the listener themselves, so Dispose closes it only when it is still
            // open.
            if (_listener.IsOpen != OpenState.Close)
            {
                _listener.Close();
            }
            _server.Dispose();
        }

        private void OpenListener()
        {
            _listener.Open("127.0.0.1", _port);
            Assert.True(TestSupport.WaitUntil(() => _listenerStates.Contains(ClientStateType.ListenerOpen)));
        }

        private CTIRemotingTalker OpenTalker(List<ClientStateType> states)
        {
            CTIRemotingTalker talker = new CTIRemotingTalker();
            talker.RemoteState += (sender, e) => { lock (states) states.Add(e.ClientState); };
            talker.Open("127.0.0.1", _port);
            Assert.True(TestSupport.WaitUntil(() => states.Contains(ClientStateType.TalkerOpen)));
            return talker;
        }

        [Fact]
        public void BroadcastsRaiseTheListenersEvents()
        {
            TestMessageArgs test = null;
            CallerIDArgs callerID = null;
            RingArgs ring = null;
            ServerStateArgs serverState = null;
            _listener.TestMessageArrived += (sender, e) => test = e;
            _listener.CallerIDArrived += (sender, e) => callerID = e;
            _listener.Ring += (sender, e) => ring = e;
            _listener.ServerState += (sender, e) => serverState = e;
            OpenListener();
            CTIRemotingTalker talker = OpenTalker(new List<ClientStateType>());

            talker.TestMessageSend(talker, new TestMessageArgs("hello"));
            CallerIDArgs sent = new CallerIDArgs();
            sent.PortNo = "3";
            sent.CallerID = "0101234567";
            sent.PhoneNo = "0212345678";
            // A fixed CatchDate lets the test compare the value after it has crossed the wire.
            sent.CatchDate = new DateTime(2026, 1, 2, 3, 4, 5);
            talker.CallerIDMessageSend(talker, sent);
            // A "ring" line makes the server broadcast a RingArgs to every client.
            _server.Send("ring");

            Assert.True(TestSupport.WaitUntil(() => test != null && callerID != null && ring != null));
            Assert.Equal("hello", test.Message);
            Assert.Equal("3", callerID.PortNo);
            Assert.Equal("0101234567", callerID.CallerID);
            Assert.Equal("0212345678", callerID.PhoneNo);
            Assert.Equal(sent.CatchDate, callerID.CatchDate);
            Assert.Equal(MessageType.Ring, ring.MessageType);

            // The end of input makes the server broadcast ServerClose before it releases its
            // clients.
            _server.EndInput();
            Assert.True(TestSupport.WaitUntil(() => serverState != null));
            Assert.Equal(ServerStateType.ServerClose, serverState.ServerState);
            talker.Close();
        }

        [Fact]
        public void ListenerReportsEachStepOfOpenAndClose()
        {
            // 70000 lies outside the TCP port range of 0 to 65535, so Open fails at once: exactly
            // one ListenerOpenFail state, checked without waiting.
            _listener.Open("127.0.0.1", 70000);
            Assert.Equal(new List<ClientStateType> { ClientStateType.ListenerOpenFail }, _listenerStates);
            _listenerStates.Clear();

            OpenListener();
            // A successful Open reports RegisterChannel first and then ListenerOpen.
            Assert.Equal(new List<ClientStateType> { ClientStateType.RegisterChannel, ClientStateType.ListenerOpen }, _listenerStates);
            Assert.True(TestSupport.WaitUntil(() => _listener.IsOpen == OpenState.Open));
            Assert.Contains(_listener.GetChannelNames(), name => name.Contains(CTIRemotingListener.ChannelName));

            _listener.Close();
            // Close adds ListenerClose and then UnRegisterChannel, after the states from opening.
            Assert.Equal(new List<ClientStateType> { ClientStateType.RegisterChannel, ClientStateType.ListenerOpen, ClientStateType.ListenerClose, ClientStateType.UnRegisterChannel }, _listenerStates);
            Assert.Equal(OpenState.Close, _listener.IsOpen);
            Assert.True(_server.WaitFor("Listener Close"));
        }

        [Fact]
        public void TalkerSendsOnlyOnceOpen()
        {
            List<string> received = new List<string>();
            _listener.TestMessageArrived += (sender, e) => { lock (received) received.Add(e.Message); };
            OpenListener();
            List<ClientStateType> states = new List<ClientStateType>();
            CTIRemotingTalker talker = new CTIRemotingTalker();
            talker.RemoteState += (sender, e) => { lock (states) states.Add(e.ClientState); };

            // Before Open, a send reports MessageSendFail and IsOpen stays false.
            talker.TestMessageSend(talker, new TestMessageArgs("too early"));
            Assert.Equal(new List<ClientStateType> { ClientStateType.MessageSendFail }, states);
            Assert.False(talker.IsOpen);

            talker.Open("127.0.0.1", _port);
            Assert.True(TestSupport.WaitUntil(() => states.Contains(ClientStateType.TalkerOpen)));
            Assert.True(talker.IsOpen);
            talker.TestMessageSend(talker, new TestMessageArgs("on time"));
            Assert.True(TestSupport.WaitUntil(() => received.Count > 0));
            // Only "on time" arrives; the message sent before Open is never delivered later.
            Assert.Equal(new[] { "on time" }, received);
            talker.Close();
        }

        [Fact]
        public void BroadCasterLogsClientStateAndDropsAListenerThatDied()
        {
            OpenListener();
            int rings = 0;
            _listener.Ring += (sender, e) => rings++;
            // A second listener in its own process, so killing it leaves its registration on the
            // server without a Close.
            using (ChildProcess deadListener = new ChildProcess("RemotingClient.exe", "listen 127.0.0.1 " + _port))
            {
                Assert.True(deadListener.WaitFor("ListenerOpen"));

                // Opening a talker broadcasts its ClientStateArgs, which only reaches the server log.
                OpenTalker(new List<ClientStateType>()).Close();
                Assert.True(_server.WaitFor("[TalkerOpen]"));
                // Opening the talker wrote its state to the server log, but the server's
                // send-start line never appeared, so the talker's state went to no client.
                Assert.Equal(0, _server.Count("전송 시작"));

                deadListener.Kill();
                _server.Send("ring");
                // The server reports two registered clients: this listener and the killed one.
                Assert.True(_server.WaitFor("등록된 클라이언트 수 : 2명"));
                Assert.True(_server.WaitFor("전송 에러"));
                _server.Send("ring");
                Assert.True(_server.WaitFor("등록된 클라이언트 수 : 1명"));
                // Both rings reach the live listener, including the one sent while the dead
                // listener was still registered.
                Assert.True(TestSupport.WaitUntil(() => rings == 2));
                // Only one send error: after its first failure, the dead listener is no longer
                // registered, and the second ring counts one client.
                Assert.Equal(1, _server.Count("전송 에러"));
            }
        }
    }
}
