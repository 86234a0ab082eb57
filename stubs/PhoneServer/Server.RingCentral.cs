// Stand-in for the cloud phone services, RingCentral's side: sign-in without a form or accounts, one
// extension ("~") on the same calls as the XSI side, its ring out, and subscriptions whose presence
// notifications are long-polled from the address in their deliveryMode.
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PhoneServer
{
    public partial class Server
    {
        private const string Extension = "~";
        private const string Presence = "/restapi/v1.0/account/~/extension/~/presence?detailedTelephonyState=true";
        private readonly List<string> _codes = new List<string>();
        private readonly List<string> _tokens = new List<string>();
        private readonly Dictionary<string, List<string>> _subscriptions = new Dictionary<string, List<string>>();

        private string RingCentral(Exchange exchange)
        {
            var path = string.Join("/", exchange.Path);
            if (path == "restapi/oauth/authorize")
            {
                var code = Guid.NewGuid().ToString("N");
                lock (_codes)
                    _codes.Add(code);
                exchange.Status = 302;
                exchange.Location = exchange.Query["redirect_uri"] + "?code=" + code + "&state=" + Uri.EscapeDataString(exchange.Query["state"]);
                return string.Empty;
            }

            if (path == "restapi/oauth/token")
            {
                lock (_codes)
                {
                    // Unlike RingCentral, the token request's Basic client credentials and
                    // redirect_uri are not checked here: any code issued by authorize is accepted,
                    // once.
                    if (!_codes.Remove(Parse(exchange.Body)["code"]))
                    {
                        exchange.Status = 400;
                        return "{\"error\":\"invalid_grant\"}";
                    }
                }

                var token = Guid.NewGuid().ToString("N");
                lock (_tokens)
                    _tokens.Add(token);
                // Answers only access_token and token_type, without RingCentral's expires_in and
                // refresh_token, and a token here stays valid for the server's lifetime.
                return JsonConvert.SerializeObject(new { access_token = token, token_type = "bearer" });
            }

            lock (_tokens)
            {
                if (!_tokens.Contains((Header(exchange, "authorization") ?? string.Empty).Replace("Bearer ", string.Empty)))
                {
                    exchange.Status = 401;
                    return string.Empty;
                }
            }

            if (path == "restapi/v1.0/account/~/extension/~/ringout")
            {
                var body = JObject.Parse(exchange.Body);
                return JsonConvert.SerializeObject(new { id = Add(Extension, "Originator", (string)body.SelectToken("to.phoneNumber"), string.Empty, (string)body.SelectToken("from.phoneNumber")).Id });
            }

            lock (_subscriptions)
            {
                // The eventFilters in the request are ignored: unlike RingCentral, every
                // subscription receives every presence change of the one extension.
                if (path == "restapi/v1.0/subscription")
                {
                    var created = Guid.NewGuid().ToString("N");
                    _subscriptions[created] = new List<string>();
                    return JsonConvert.SerializeObject(new { id = created, deliveryMode = new { transportType = "PubNub", address = "/restapi/v1.0/subscription/" + created + "/notifications" } });
                }

                // subscription/{id}/notifications waits up to 20 s for a notification.
                var id = exchange.Path.Length > 3 ? exchange.Path[3] : string.Empty;
                List<string> queue;
                if (exchange.Path.Length == 5 && _subscriptions.TryGetValue(id, out queue) && queue.Count == 0)
                    Monitor.Wait(_subscriptions, 20000);

                if (_subscriptions.TryGetValue(id, out queue))
                {
                    if (exchange.Method == "DELETE")
                        _subscriptions.Remove(id);
                    var answer = "[" + string.Join(",", queue) + "]";
                    queue.Clear();
                    return answer;
                }
            }

            exchange.Status = 404;
            return string.Empty;
        }

        private void Notify(Call call)
        {
            if (call.User != Extension)
                return;

            var inbound = call.Personality == "Terminator";
            var status = call.State == null ? "NoCall" : call.State == "Active" ? "CallConnected" : "Ringing";
            var activeCalls = call.State == null ? new object[0] : new object[]
            {
                new { id = call.Id, direction = inbound ? "Inbound" : "Outbound", from = inbound ? call.Number : call.Own, fromName = inbound ? call.Name : string.Empty,
                    to = inbound ? call.Own : call.Number, toName = inbound ? string.Empty : call.Name, telephonyStatus = status }
            };
            var message = JsonConvert.SerializeObject(new { @event = Presence, body = new { telephonyStatus = status, activeCalls } });
            lock (_subscriptions)
            {
                foreach (var queue in _subscriptions.Values)
                    queue.Add(message);
                Monitor.PulseAll(_subscriptions);
            }
        }
    }
}
