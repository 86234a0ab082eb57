/*
 * Places outgoing calls through the XSI call-control API with HTTP Basic credentials, and detects
 * calls by polling. Connect stores the login and password, then starts a background task. Every
 * 5000 ms that task fetches the user's call list and stamps each listed call in ActiveCalls with a
 * fresh poll GUID. It then requests details for calls not yet notified and drops calls the poll
 * did not stamp. Details of an active call become CallData for OnNotify, marshalled to the Parent
 * control's thread when one is set. Connect must run first so that requests carry credentials, and
 * Dispose ends the loop by clearing _sendHeartbeats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using CloudPhoneSystems.Interfaces;
using Entities;
using Entities.Classes;
using Entities.CallCenter.Classes;
using RingCentral;
using CloudPhoneSystems.Classes.Nextiva;
using System.Threading.Tasks;
using System.Diagnostics;
using SystemShared.Services;
using System.Xml.Linq;

namespace CloudPhoneSystems.Classes
{
    public class NextivaAPI : ICloudPhoneSystem
    {
        /// <summary>
        /// Serves both as the channel expiry and as the heartbeat sleep in milliseconds, so
        /// changing it also changes the poll interval.
        /// </summary>
        private const int _expires = 5000;
        private bool _connected;
        private string _channelSetId;
        private string _login;
        private string _password;
        /// <summary>
        /// The loop checks this before each poll, so clearing it stops polling after the current
        /// poll and sleep finish.
        /// </summary>
        private bool _sendHeartbeats = true;
        private string _notificationLog;
        private string _callConnectedLog;
        private string _authenticatedLog;

        #region properties
        /// <summary>
        /// Calls seen by polling, identified by ID. Each entry's TrackingUID is the GUID of the
        /// last poll that listed it.
        /// </summary>
        private IList<ActiveCall> ActiveCalls { get; set; }
        /// <summary>
        /// When set, callbacks are queued with BeginInvoke onto this control's thread, because
        /// polling runs on a thread-pool thread. BeginInvoke needs the control's handle to be
        /// created.
        /// </summary>
        public Control Parent { get; set; }

        public ConnectDelegate OnConnect { get; set; }
        public ErrorDelegate OnError { get; set; }
        public NotifyDelegate OnNotify { get; set; }
        public bool Connected
        {
            get
            {
                return _connected;
            }
        }
        #endregion

        #region constructors

        public NextivaAPI()
        {
            // The notification log receives the raw call-detail XML for each remote party that is
            // processed.
            _notificationLog = LogMethods.CreateLog("NextivaNotification");
            _callConnectedLog = LogMethods.CreateLog("NextivaCallConnected");
            _authenticatedLog = LogMethods.CreateLog("NextivaAuthenticated");
            ActiveCalls = new List<ActiveCall>();
        }

        #endregion

        #region  methods
        public void Connect(string login, string password, string extension, string directNumber, bool testConnection)
        {
            try
            {
                _login = login;
                _password = password;

                // The credentials are already stored, but with no OnConnect handler the method
                // returns here, leaving Connected false and starting no heartbeat.
                if (OnConnect == null)
                    return;

                if (Parent != null)
                {
                    // BeginInvoke only queues OnConnect, so _connected is set and polling may
                    // start before the handler runs.
                    Parent.BeginInvoke((MethodInvoker)(delegate()
                    {

                        OnConnect();
                    }));
                }
                else
                {
                    OnConnect();
                }

                _connected = true;
                StartSendingHeartbeat();
            }
            catch (Exception ex)
            {
                // Any exception is shown to the user instead of propagating.
                MessageBox.Show(ex.Message);
            }
        }

        private void StartSendingHeartbeat()
        {
            // The loop runs on a thread-pool thread. The task is not kept, so only _sendHeartbeats
            // can stop it.
            Task.Factory.StartNew(() =>
                {
                    while (_sendHeartbeats)
                    {
                        SendHeartbeat();
                        // Sleeping after each poll leaves a fixed 5000 ms gap between the end of
                        // one poll and the start of the next.
                        System.Threading.Thread.Sleep(_expires);
                    }

                });
        }

        private void SendHeartbeat()
        {
            try
            {
                // With byLogin true, only calls whose XML text contains the login are tracked.
                GetActiveCalls(true);
            }
            catch (Exception ex)
            {
                // Once this is false, a later Connect starts a task whose loop exits at once,
                // because nothing here sets the flag back to true.
                _sendHeartbeats = false;
                Trace.WriteLine(string.Format("Error with hearbeat {0}", ex.Message));
            }
        }

        #endregion
        public void Subscribe()
        {
           
        }

        #region helper methods
        static CreateChannelRequest GetChannelData()
        {
            // A new GUID on each call, so every request names a fresh channel set.
            var channelData = new CreateChannelRequest()
            {
                ChannelSetId = Guid.NewGuid().ToString(),
                Priority = 1,
                Weight = 50,
                Expires = _expires
            };

            return channelData;
        }

        SubscriptionRequestData CreateSubscriptionRequest()
        {
            // Uses whatever _channelSetId holds at the time of the call.
            var subscriptionRequest = new SubscriptionRequestData()
            {
                TargetIdType = "User",
                Event = "Advanced Call",
                Expires = 10000,
                ChannelSetId = _channelSetId,
                ApplicationId = "TelneniaIMS"
            };

            return subscriptionRequest;
        }
        
        #region ICloudPhoneSystem
        public void RingOut(string phoneNumber)
        {
            
            var cleanPhoneNumber = phoneNumber.RemovePhoneFormatting();
            try
            {
                // POSTs to the user's calls/new resource with the cleaned number as the address
                // query value.
                var webRequest = CreateHttpRequest.WithPostMethod(string.Format("com.broadsoft.xsi-actions/v2.0/user/{0}/calls/new?address={1}", _login, cleanPhoneNumber), _login, _password);
                using (var response = webRequest.GetResponse() as HttpWebResponse)
                {
                    // Only 201 Created counts as success, so a 200 also raises the error.
                    // GetResponse itself throws WebException on 4xx and 5xx, and both cases land
                    // in the catch, which shows a message box.
                    if (response != null && response.StatusCode != HttpStatusCode.Created)
                        throw new Exception("Unable to ring out");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void GetCallDetails(ActiveCall activeCall)
        {
            try
            {
                // Fetches one call by its ID under the user's calls.
                var webRequest = CreateHttpRequest.WithGetMethod(string.Format("com.broadsoft.xsi-actions/v2.0/user/{0}/calls/{1}?allowDetatched=false", _login, activeCall.ID), _login, _password);

                using (var response = webRequest.GetResponse() as HttpWebResponse)
                {
                    if (response != null && response.StatusCode != HttpStatusCode.OK)
                        throw new Exception("Unable to retrieve call details");

                    var stream = response.GetResponseStream();
                    if (stream != null)
                    {
                        var xml = new StreamReader(stream, Encoding.UTF8).ReadToEnd();

                        var doc = new XmlDocument();
                        doc.LoadXml(xml);
                        var stateNodes = doc.GetElementsByTagName("state");
                        // Only the first state element counts. A call that is not Active returns
                        // without setting NotificationSent, so the next poll asks again. With no
                        // state element, Item(0) is null and the resulting exception goes to the
                        // trace in the catch.
                        if (stateNodes.Item(0).InnerText != "Active")
                            return;

                        // Only the first personality element is read, and it applies to every
                        // remote party in the response.
                        var directionNodes = doc.GetElementsByTagName("personality");
                        var remoteParty = doc.GetElementsByTagName("remoteParty");

                        foreach (XmlNode node in remoteParty)
                        {
                            Trace.WriteLine(node.GetChildByName("name") == null ? string.Empty : node.GetChildByName("name").InnerText);
                            Trace.WriteLine(node.GetChildByName("address").InnerText);
                            // The whole response XML is appended once per remoteParty.
                            LogMethods.AppendToLog(_notificationLog, xml);
                            // With no handler the call stays unmarked, so its details are fetched
                            // again on every poll until a handler is attached.
                            if (OnNotify == null)
                                return;

                            // A new CallData per remote party, so each queued BeginInvoke closure
                            // captures its own instance.
                            var callData = new CallData();
                            
                            switch (directionNodes.Item(0).InnerText)
                            {
                                case "Terminator":
                                    callData.CallDirection = CallDirection.Inbound;
                                    break;
                                case "Originator":
                                    callData.CallDirection = CallDirection.Outbound;
                                    break;
                                default:
                                    callData.CallDirection = CallDirection.Both;
                                    break;
                            }

                            callData.CallerName = node.GetChildByName("name") == null ? string.Empty : node.GetChildByName("name").InnerText;
                            callData.PhoneNumber = node.GetChildByName("address").InnerText;

                            // An empty address sends no notification, but the call is still marked
                            // as notified below and is not retried.
                            if (!string.IsNullOrEmpty(callData.PhoneNumber))
                            {
                                if (Parent != null)
                                {
                                    Parent.BeginInvoke((MethodInvoker)(delegate()
                                    {
                                        OnNotify(callData);
                                    }));
                                }
                                else
                                {
                                    OnNotify(callData);
                                }
                            }

                            activeCall.NotificationSent = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// With byLogin false every listed call is tracked. With true, only call elements whose
        /// text contains the login are tracked.
        /// </summary>
        public void GetActiveCalls(bool byLogin)
        {
            try
            {
                var webRequest = CreateHttpRequest.WithGetMethod(string.Format("com.broadsoft.xsi-actions/v2.0/user/{0}/calls", _login), _login, _password);
                // One GUID per poll. Every call listed in this response gets it, and calls still
                // holding an older GUID are removed afterwards.
                var trackingUID = Guid.NewGuid();

                using (var response = webRequest.GetResponse() as HttpWebResponse)
                {
                    if (response != null && response.StatusCode != HttpStatusCode.OK)
                        throw new Exception("Unable to retrieve call list");

                    var stream = response.GetResponseStream();

                    if (stream != null)
                    {
                        var xml = new StreamReader(stream, Encoding.UTF8).ReadToEnd();

                        var doc = new XmlDocument();
                        doc.LoadXml(FixXmlFormatting(xml));
                        var callNodes = doc.GetElementsByTagName("call");
                        foreach (XmlNode node in callNodes)
                        {
                            // The first child's text is taken as the call ID. InnerText covers all
                            // descendant text, so the login can match anywhere inside the call
                            // element.
                            if (!byLogin || node.InnerText.Contains(_login))
                                AddActiveCall(node.FirstChild.InnerText, trackingUID);
                        }

                    }
                    Trace.WriteLine(ActiveCalls.Count);
                }
                // Runs only if the request and the parse succeed. An exception skips both the
                // detail fetches and the cleanup, leaving ActiveCalls as it was.
                UpdateActiveCalls(trackingUID);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Removes every exact copy of the UTF-8 declaration, then puts one at position 0. For
        /// example, "&lt;Calls/&gt;" becomes the declaration followed by "&lt;Calls/&gt;", and a
        /// response already starting with the declaration is unchanged.
        /// </summary>
        public string FixXmlFormatting(string xml)
        {
            string xmlDeclaration = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
            return xml.Replace(xmlDeclaration, "").Insert(0, xmlDeclaration);
        }

        /// <summary>
        /// A call seen again is only restamped and keeps its NotificationSent flag, while a new ID
        /// starts unnotified. A duplicate ID within one response is added only once.
        /// </summary>
        private void AddActiveCall(string id, Guid trackingUID)
        {
            if (ActiveCalls.Any(a => a.ID == id))
            {
                ActiveCalls.FirstOrDefault(c => c.ID == id).TrackingUID = trackingUID;
            
            }
            else
            {
                ActiveCalls.Add(new ActiveCall()
                {
                    ID = id,
                    TrackingUID = trackingUID,
                    NotificationSent = false
                });
            }
        }

        private void CleanupActiveCalls(Guid trackingUID)
        {
            // ToList takes a snapshot of the stale calls first, because removing from ActiveCalls
            // while enumerating its Where query would throw InvalidOperationException.
            var callsToRemove = ActiveCalls.Where(a => a.TrackingUID != trackingUID).ToList();

            foreach (var call in callsToRemove)
            {
                ActiveCalls.Remove(call);
            }
        }

        /// <summary>
        /// Example: poll G1 lists A and B, and poll G2 lists only B. B is restamped G2, while A
        /// keeps G1 and is removed here.
        /// </summary>
        private void UpdateActiveCalls(Guid trackingUID)
        {
            // GetCallDetails only sets flags and never adds or removes entries, so enumerating the
            // live query is allowed. Details are fetched before cleanup, so an unnotified call
            // missing from this poll is queried once more.
            foreach (var call in ActiveCalls.Where(a => a.NotificationSent == false))
            {
                GetCallDetails(call);
            }

            CleanupActiveCalls(trackingUID);
        }
        #endregion

        #endregion

        public void Dispose()
        {
            // Only stops the polling loop, which exits at its next check after any current poll
            // and sleep.
            _sendHeartbeats = false;
        }


    }
}
