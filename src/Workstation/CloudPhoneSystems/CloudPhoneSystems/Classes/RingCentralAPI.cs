/*
 * Connects a desktop client to RingCentral through a browser-based OAuth authorization-code flow,
 * then subscribes to account events and can place RingOut calls. Connect saves the caller's
 * settings, starts a local web server on the redirect address and opens the authorization page.
 * When the browser is redirected back, Response exchanges the returned code for a session and
 * calls Subscribe. Subscribe attaches either test handlers that only show message boxes or
 * handlers that forward to the OnConnect and OnError delegates, switching to the Parent control's
 * thread when one is set. RingOut uses the same authenticated SDK platform and the direct number
 * and login saved by Connect.
 */
namespace CloudPhoneSystems.Classes
{
    using CloudPhoneSystems.Interfaces;
    using Entities.CallCenter.Classes;
    using Newtonsoft.Json;
    using RingCentral;
    using RingCentral.Http;
    using RingCentral.Subscription;
    using SystemShared;
    using SystemShared.Services;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Windows.Forms;

    public partial class RingCentralAPI : ICloudPhoneSystem
    {
        /// <summary>
        /// Connect listens on this address and also names it in the authorization request, so the
        /// two must match for the browser redirect to reach Response.
        /// </summary>
        private const String REDIRECT_URI = "http://localhost:8080/callback/";

        private SDK _sdk;
        private bool _testConnection;
        private String _login;
        private String _directNumber;
        private SystemShared.SimpleWebServer.WebServer _ws;
        private String _notificationLog;
        private String _callConnectedLog;
        private String _authenticatedLog;
        private bool _connected;

        public Control Parent { get; set; }
        public ConnectDelegate OnConnect { get; set; }
        public ErrorDelegate OnError { get; set; }
        public NotifyDelegate OnNotify { get; set; }
        public Boolean Connected { get { return _connected; } }

        public RingCentralAPI()
        {
            _sdk = new SDK("YOUR_APP_KEY", "YOUR_APP_SECRET", System.Configuration.ConfigurationManager.AppSettings["RingCentralUrl"] ?? "https://platform.ringcentral.com/", "IMS4", "1");
            _notificationLog = LogMethods.CreateLog("RingCentralNotification");
            _callConnectedLog = LogMethods.CreateLog("RingCentralCallConnected");
            _authenticatedLog = LogMethods.CreateLog("RingCentralAuthenticated");
        }

        public void Connect(String login, String password, String extension, String directNumber, Boolean testConnection)
        {
            _testConnection = testConnection;
            _login = login;
            _directNumber = directNumber;

            try
            {
                // Any server left from an earlier Connect is stopped first, so the new one can
                // listen on the same prefix.
                if (_ws != null && _ws.IsListening)
                    _ws.Stop();

                _ws = new SystemShared.SimpleWebServer.WebServer(Response, new string[] { REDIRECT_URI });
                _ws.Run();
                
                String uri = _sdk.Platform.AuthorizeUri(REDIRECT_URI, "CALLBACK").Replace("//restapi", "/restapi");
                // Process.Start with a URL opens it in the default browser, where the user signs
                // in; the rest of the flow continues later in Response.
                Process.Start(uri);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private String Response(HttpListenerRequest request)
        {
            try
            {
                // Exchanges the authorization code from the redirect's query string for a session;
                // a missing code or any failure here or in Subscribe is caught below.
                _sdk.Platform.Authenticate(request.QueryString["code"], REDIRECT_URI);
                Subscribe();
            }
            catch 
            {
                MessageBox.Show("Connection Failed - invalid credentials");
            }

            // The server stops after this first callback whether or not authentication worked, so
            // a retry needs a new Connect.
            _ws.Stop();
            return String.Empty;
        }

        public void Subscribe()
        {
            SubscriptionService ss = _sdk.CreateSubscription();
            ss.EventFilters.Add("/restapi/v1.0/account/~/extension/~/message-store");
            ss.EventFilters.Add("/restapi/v1.0/account/~/extension/~/presence?detailedTelephonyState=true");

            // In test mode no notification handler is attached, so only the success or failure of
            // the subscription is reported.
            if (_testConnection)
            {
                ss.ConnectEvent += TestConnectEvent;
                ss.ErrorEvent += TestErrorEvent;
            }
            else
            {
                ss.ConnectEvent += ConnectEvent;
                ss.NotificationEvent += NotificationEvent;
                ss.ErrorEvent += ErrorEvent;
            }

            if (ss.Alive())
                ss.Remove();

            ss.Register();
        }

        private void TestConnectEvent(Object sender, SubscriptionEventArgs args)
        {
            MessageBox.Show("Test Connection Succeeded");
        }

        private void TestErrorEvent(Object sender, SubscriptionEventArgs args)
        {
            MessageBox.Show("Test Connection Failed");
        }

        private void ConnectEvent(Object sender, SubscriptionEventArgs args)
        {
            // With no OnConnect set the event is ignored entirely, and Connected stays false.
            if (OnConnect == null) return;

            _connected = true;
            LogMethods.AppendToLog(_authenticatedLog, args.Message.ToString());
            // BeginInvoke queues the callback on the thread that owns Parent and returns without
            // waiting for it.
            if (Parent != null)
                Parent.BeginInvoke(new MethodInvoker(() => OnConnect()));
            else
                OnConnect();
        }

        private void ErrorEvent(Object sender, SubscriptionEventArgs args)
        {
            if (OnError == null) return;

            if (Parent != null)
                Parent.BeginInvoke(new MethodInvoker(() => OnError()));
            else
                OnError();
        }

        public void RingOut(String phoneNumber)
        {
            // Places a call from the direct number saved by Connect to phoneNumber, with the login
            // shown as caller ID.
            var bodyParams = new
            {
                from = new
                {
                    phoneNumber = _directNumber
                },
                to = new
                {
                    phoneNumber = phoneNumber
                },
                callerId = new
                {
                    phoneNumber = _login
                },
                playPrompt = true
            };

            String json = JsonConvert.SerializeObject(bodyParams);

            Request req = new Request("restapi/v1.0/account/~/extension/~/ringout", json);
            
            _sdk.Platform.Post(req);
        }

        public void Dispose()
        {
        }
    }
}
