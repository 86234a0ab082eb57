using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using CloudPhoneSystems.Classes;
using Entities.CallCenter.Classes;
using Xunit;

namespace CloudPhoneSystems.Tests
{
    [Collection("StandIn")]
    public class NextivaAPITests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test starts with an empty list of
        /// what OnNotify received.
        /// </summary>
        private readonly List<CallData> _notified = new List<CallData>();

        private NextivaAPI Connect(string login, string password)
        {
            var api = new NextivaAPI { OnNotify = _notified.Add };
            api.Connect(login, password, null, null, false);
            return api;
        }

        [Fact]
        public void ConnectRaisesOnConnectAndTheHeartbeatNotifiesAnAnsweredCall()
        {
            // The call is answered before Connect, so the background heartbeat alone must find it
            // Active and notify it.
            StandIn.Get("answer?call=" + StandIn.Ring("heartbeat"));
            var connected = false;
            var api = new NextivaAPI { OnConnect = () => connected = true, OnNotify = _notified.Add };

            api.Connect("heartbeat", "pw", null, null, false);

            Assert.True(connected && api.Connected);
            Assert.True(StandIn.Wait(() => _notified.Count > 0));
            Assert.Equal(CallDirection.Inbound, _notified[0].CallDirection);
            Assert.Equal("tel:+16505550101", _notified[0].PhoneNumber);
            Assert.Equal("Ann Lee", _notified[0].CallerName);
        }

        [Fact]
        public void NotifiesOnceWhenAnAlertingCallIsAnsweredAndDropsItWhenHungUp()
        {
            var api = Connect("rules", "pw");
            var id = StandIn.Ring("rules");
            api.GetActiveCalls(true);
            // A call that is only Alerting must not notify yet.
            Assert.Empty(_notified);

            StandIn.Get("answer?call=" + id);
            api.GetActiveCalls(true);
            // A second poll while the call stays Active must not notify again, hence Single.
            api.GetActiveCalls(true);
            Assert.Single(_notified);

            StandIn.Get("hangup?call=" + id);
            api.GetActiveCalls(true);
            var activeCalls = (IList<ActiveCall>)typeof(NextivaAPI).GetProperty("ActiveCalls", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(api);
            Assert.Empty(activeCalls);
        }

        [Fact]
        public void ACallListLongerThanOneReadIsReadToItsEnd()
        {
            var api = Connect("busy", "pw");
            // Each entry of the XSI call list takes about 58 bytes, so 201 calls make about 11,700
            // bytes. The answered call comes last and is found only if the whole answer is read.
            for (var i = 0; i < 200; i++)
                StandIn.Ring("busy");
            StandIn.Get("answer?call=" + StandIn.Ring("busy"));
            api.GetActiveCalls(true);
            Assert.Single(_notified);
        }

        [Fact]
        public void DisposeStopsTheHeartbeat()
        {
            var api = new NextivaAPI { OnConnect = () => { }, OnNotify = _notified.Add };
            api.Connect("disposed", "pw", null, null, false);
            api.Dispose();
            Thread.Sleep(1000);
            StandIn.Get("answer?call=" + StandIn.Ring("disposed"));
            // If the heartbeat still ran after Dispose, it would notify the answered call within
            // these 5.5 s; the test expects nothing.
            Thread.Sleep(5500);
            Assert.Empty(_notified);
        }

        [Fact]
        public void RingOutPlacesAnOutboundCallToTheNumberWithoutFormatting()
        {
            var api = Connect("ringout", "pw");
            api.RingOut("(555) 123-4567");

            StandIn.Get("answer?call=" + StandIn.Server.Calls.Last().Id);
            api.GetActiveCalls(true);
            Assert.Equal(CallDirection.Outbound, _notified.Single().CallDirection);
            Assert.Equal("tel:5551234567", _notified.Single().PhoneNumber);
        }

        [Fact]
        public void AWrongPasswordNotifiesNothingAndItsRingOutIsRefusedInAMessageBox()
        {
            var api = Connect("wrong", "bad");
            StandIn.Get("answer?call=" + StandIn.Ring("wrong"));
            api.GetActiveCalls(true);
            Assert.Empty(_notified);

            // RingOut runs on another thread because its message box would hold this one; the
            // box's text must mention 401.
            var ringOut = new Thread(() => api.RingOut("5551234567"));
            ringOut.Start();
            Assert.Contains("401", StandIn.CloseMessageBox());
            ringOut.Join();
        }
    }
}
