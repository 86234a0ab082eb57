// Stand-in for RingCentral's C# SDK: a subscription. RingCentral's own transport (PubNub) can't be had,
// so its notifications are long-polled from the address in the subscription's deliveryMode.
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RingCentral.Subscription
{
    public class SubscriptionService
    {
        private readonly Platform _platform;
        private string _id;

        public SubscriptionService(Platform platform)
        {
            _platform = platform;
            EventFilters = new List<string>();
        }

        public List<string> EventFilters { get; private set; }

        public event EventHandler<SubscriptionEventArgs> ConnectEvent;
        public event EventHandler<SubscriptionEventArgs> NotificationEvent;
        public event EventHandler<SubscriptionEventArgs> ErrorEvent;

        public bool Alive()
        {
            return _id != null;
        }

        /// <summary>
        /// RingCentral's SDK renews a subscription before it expires. This one is never renewed and
        /// lasts until Remove, or until a failed poll clears _id and raises ErrorEvent once.
        /// </summary>
        public void Register()
        {
            string address;
            try
            {
                var body = JsonConvert.SerializeObject(new { eventFilters = EventFilters, deliveryMode = new { transportType = "PubNub" } });
                var answer = JObject.Parse(_platform.Send("POST", "/restapi/v1.0/subscription", body));
                _id = (string)answer["id"];
                address = (string)answer.SelectToken("deliveryMode.address");
                Raise(ConnectEvent, answer.ToString());
            }
            catch (Exception ex)
            {
                Raise(ErrorEvent, ex.Message);
                return;
            }

            new Thread(() => Deliver(_id, address)) { IsBackground = true }.Start();
        }

        private void Deliver(string id, string address)
        {
            while (_id == id)
            {
                try
                {
                    foreach (var notification in JArray.Parse(_platform.Send("GET", address)))
                        Raise(NotificationEvent, notification.ToString(Formatting.None));
                }
                catch (Exception ex)
                {
                    if (_id == id)
                    {
                        _id = null;
                        Raise(ErrorEvent, ex.Message);
                    }
                }
            }
        }

        public void Remove()
        {
            var id = _id;
            _id = null;
            _platform.Send("DELETE", "/restapi/v1.0/subscription/" + id);
        }

        private void Raise(EventHandler<SubscriptionEventArgs> handler, string message)
        {
            if (handler != null)
                handler(this, new SubscriptionEventArgs(message));
        }
    }
}
