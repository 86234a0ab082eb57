/*
 * Turns RingCentral subscription notifications into OnNotify calls. Every message is first logged
 * as received; one without body.activeCalls, such as a message-store event, stops there. Each
 * active call whose telephonyStatus is CallConnected is logged again and mapped to CallData, using
 * from and fromName for inbound calls and to and toName otherwise. When Parent is set, OnNotify
 * runs through Parent.BeginInvoke; otherwise it runs on the notifying thread.
 */
namespace CloudPhoneSystems.Classes
{
    using Entities.CallCenter.Classes;
    using Newtonsoft.Json.Linq;
    using RingCentral.Subscription;
    using SystemShared.Services;
    using System;
    using System.Windows.Forms;

    public partial class RingCentralAPI
    {
        private void NotificationEvent(Object sender, SubscriptionEventArgs args)
        {
            String message = args.Message.ToString();
            LogMethods.AppendToLog(_notificationLog, message);

            JToken activeCalls = JObject.Parse(message).SelectToken("body.activeCalls");
            if (OnNotify == null || activeCalls == null) return;

            foreach (JToken call in activeCalls)
            {
                // Ringing, answering and hanging up give Ringing, CallConnected and then an empty
                // activeCalls list, so only the answer notifies.
                if ((String)call["telephonyStatus"] != "CallConnected") continue;

                LogMethods.AppendToLog(_callConnectedLog, message);
                bool inbound = (String)call["direction"] == "Inbound";
                var callData = new CallData
                {
                    CallDirection = inbound ? CallDirection.Inbound : CallDirection.Outbound,
                    PhoneNumber = (String)call[inbound ? "from" : "to"],
                    CallerName = (String)call[inbound ? "fromName" : "toName"]
                };

                if (Parent != null)
                    Parent.BeginInvoke(new MethodInvoker(() => OnNotify(callData)));
                else
                    OnNotify(callData);
            }
        }
    }
}
