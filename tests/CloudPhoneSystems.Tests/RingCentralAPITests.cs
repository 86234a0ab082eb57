using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using CloudPhoneSystems.Classes;
using Entities.CallCenter.Classes;
using RingCentral.Subscription;
using Xunit;

namespace CloudPhoneSystems.Tests
{
    [Collection("StandIn")]
    public class RingCentralAPITests
    {
        /// <summary>
        /// The authorize URL as Platform.AuthorizeUri builds it for this app key, redirect URI and
        /// state, percent-encoded the same way.
        /// </summary>
        private const string SignIn = StandIn.Url + "restapi/oauth/authorize?response_type=code&client_id=YOUR_APP_KEY&redirect_uri=http%3A%2F%2Flocalhost%3A8080%2Fcallback%2F&state=CALLBACK";
        private readonly List<CallData> _notified = new List<CallData>();
        private bool _connected;
        private bool _failed;

        // Connects as the workstation does, closes the message box of Mono's Process.Start, and signs in as the browser would.
        private RingCentralAPI Connect(bool testConnection, string browser = SignIn)
        {
            var api = new RingCentralAPI { OnConnect = () => _connected = true, OnError = () => _failed = true, OnNotify = _notified.Add };
            var connect = new Thread(() => api.Connect("+16505550199", "pw", "101", "+16505550100", testConnection));
            connect.Start();
            StandIn.CloseMessageBox();
            connect.Join();
            new Thread(() =>
            {
                try
                {
                    // WebClient follows the 302 to the callback, which delivers the code. A failed
                    // fetch is ignored; each test asserts on what follows instead.
                    new WebClient().DownloadString(browser);
                }
                catch (WebException)
                {
                }
            }) { IsBackground = true }.Start();
            return api;
        }

        [Fact]
        public void SignInRegistersTheSubscriptionAndRaisesOnConnect()
        {
            var api = Connect(false);
            // Connected and OnConnect both depend on the token exchange and the subscription
            // succeeding.
            Assert.True(StandIn.Wait(() => _connected && api.Connected));
        }

        [Fact]
        public void OnlyAConnectedCallNotifiesWithItsFarPartyAndAMessageStoreNotificationNothing()
        {
            var api = Connect(false);
            Assert.True(StandIn.Wait(() => _connected));
            var id = StandIn.Ring("~");
            StandIn.Get("answer?call=" + id);
            // Ring, answer and hang-up queue three presence notifications: Ringing, CallConnected,
            // then NoCall with no activeCalls. Only the middle one should notify.
            StandIn.Get("hangup?call=" + id);
            // A message-store event is fed straight into the private handler by reflection. It has
            // no body.activeCalls, so it must notify nothing.
            typeof(RingCentralAPI).GetMethod("NotificationEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(api,
                new object[] { null, new SubscriptionEventArgs("{\"event\":\"/restapi/v1.0/account/~/extension/~/message-store\",\"body\":{\"changes\":[{\"type\":\"VoiceMail\",\"newCount\":1}]}}") });

            Assert.True(StandIn.Wait(() => _notified.Count > 0));
            // Gives a second, unwanted notification time to arrive before Single checks.
            Thread.Sleep(500);
            var call = Assert.Single(_notified);
            Assert.Equal(CallDirection.Inbound, call.CallDirection);
            // For an inbound call the far party is the raw from number, without the tel: prefix
            // the Nextiva side reports.
            Assert.Equal("+16505550101", call.PhoneNumber);
            Assert.Equal("Ann Lee", call.CallerName);
        }

        [Fact]
        public void RingOutPlacesACallFromTheDirectNumberToTheNumber()
        {
            var api = Connect(false);
            Assert.True(StandIn.Wait(() => _connected));
            api.RingOut("5551234567");

            var call = StandIn.Server.Calls.Last();
            Assert.Equal("~", call.User);
            Assert.Equal("+16505550100", call.Own);
            Assert.Equal("5551234567", call.Number);
        }

        [Fact]
        public void ARefusedCodeShowsInvalidCredentials()
        {
            Connect(false, "http://localhost:8080/callback/?code=refused&state=CALLBACK");
            Assert.Equal("Connection Failed - invalid credentials", StandIn.CloseMessageBox());
            Assert.False(_connected);
        }

        [Fact]
        public void TestModeShowsWhetherTheSubscriptionWorksAndRaisesNoOnConnect()
        {
            Connect(true);
            Assert.Equal("Test Connection Succeeded", StandIn.CloseMessageBox());
            // Stop clears the subscriptions and wakes the waiting long poll, which then answers
            // 404. That failure must show the second box.
            StandIn.Server.Stop();
            try
            {
                Assert.Equal("Test Connection Failed", StandIn.CloseMessageBox());
            }
            finally
            {
                // Restarts the listener for later tests even when the assert fails.
                StandIn.Server.Start();
            }

            // Test mode must not raise OnConnect.
            Assert.False(_connected);
        }

        [Fact]
        public void AFailedDeliveryRaisesOnError()
        {
            Connect(false);
            Assert.True(StandIn.Wait(() => _connected));
            // The pending long poll gets a 404 once its subscription is cleared, and the stub's
            // Deliver raises ErrorEvent. The test expects that to reach OnError.
            StandIn.Server.Stop();
            try
            {
                Assert.True(StandIn.Wait(() => _failed));
            }
            finally
            {
                StandIn.Server.Start();
            }
        }
    }
}
