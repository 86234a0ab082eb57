// Stand-in for the cloud phone services: serves BroadWorks XSI actions (Nextiva) on calls kept in memory
// (RingCentral's side is in Server.RingCentral.cs), and lets a person or a test play the far end: ring a user,
// answer a call, hang it up.
// Start: PhoneServer.exe <port> <login>:<password> ...
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace PhoneServer
{
    public partial class Server
    {
        private readonly TcpListener _listener;
        private readonly Dictionary<string, string> _users;
        public readonly List<Call> Calls = new List<Call>();
        private int _lastId;

        public Server(int port, Dictionary<string, string> users)
        {
            _users = users;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static void Main(string[] args)
        {
            new Server(int.Parse(args[0]), args.Skip(1).Select(a => a.Split(':')).ToDictionary(a => a[0], a => a[1])).Start();
            Console.WriteLine("Listening on http://localhost:{0}/", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = _listener.AcceptTcpClient();
                        new Thread(() => Answer(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_subscriptions)
            {
                _subscriptions.Clear();
                Monitor.PulseAll(_subscriptions);
            }
        }

        // System.Web's HttpUtility is not used: on Mono it takes over the process's configuration.
        // Mono's HttpWebRequest posts without a Content-Length, which HttpListener refuses: HTTP is read here.
        private void Answer(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var head = new StringBuilder();
                int next;
                while (!head.ToString().EndsWith("\r\n\r\n") && (next = stream.ReadByte()) >= 0)
                    head.Append((char)next);

                var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                var target = new Uri(new Uri("http://localhost/"), lines[0].Split(' ')[1]);
                var exchange = new Exchange
                {
                    Method = lines[0].Split(' ')[0],
                    Path = target.AbsolutePath.Trim('/').Split('/'),
                    Query = Parse(target.Query.TrimStart('?')),
                    Headers = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2)).ToDictionary(h => h[0].ToLowerInvariant(), h => h[1].Trim()),
                    Status = 200
                };

                // Only a Content-Length body is read. A chunked body, which a real HTTP server
                // would decode, is left unread, and Body is empty.
                var body = new byte[int.Parse(Header(exchange, "content-length") ?? "0")];
                for (var read = 0; read < body.Length; )
                    read += stream.Read(body, read, body.Length - read);
                exchange.Body = Encoding.UTF8.GetString(body);

                string answer;
                try
                {
                    answer = Route(exchange);
                }
                catch (Exception ex)
                {
                    exchange.Status = 400;
                    answer = ex.Message;
                }

                var bytes = Encoding.UTF8.GetBytes(answer);
                var header = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0} {1}\r\nContent-Length: {2}\r\nConnection: close\r\n{3}\r\n",
                    exchange.Status, (HttpStatusCode)exchange.Status, bytes.Length, exchange.Location == null ? string.Empty : "Location: " + exchange.Location + "\r\n"));
                stream.Write(header, 0, header.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        private string Route(Exchange exchange)
        {
            var query = exchange.Query;
            switch (exchange.Path[0])
            {
                case "ring":
                    return Add(query["user"], "Terminator", query["from"], query["name"], query["to"]).Id;
                case "answer":
                    return Change(query["call"], "Active");
                case "hangup":
                    return Change(query["call"], null);
                case "com.broadsoft.xsi-actions":
                    return Xsi(exchange);
                case "restapi":
                    return RingCentral(exchange);
            }

            exchange.Status = 404;
            return string.Empty;
        }

        private string Xsi(Exchange exchange)
        {
            var path = exchange.Path;
            var login = path[3];
            string password;
            var authorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + (_users.TryGetValue(login, out password) ? password : null)));
            if (password == null || Header(exchange, "authorization") != "Basic " + authorization)
            {
                exchange.Status = 401;
                return string.Empty;
            }

            lock (Calls)
            {
                if (path.Length == 5)
                    return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Calls xmlns=\"http://schema.broadsoft.com/xsi\">"
                        + string.Concat(Calls.Where(c => c.User == login).Select(c => string.Format("<call><callId>{0}</callId><userId>{1}</userId></call>", c.Id, login)))
                        + "</Calls>";

                // BroadWorks XSI answers a new call with an XML document holding the call id; here
                // the whole body is the bare id.
                if (path[5] == "new")
                {
                    exchange.Status = 201;
                    return Add(login, "Originator", exchange.Query["address"], string.Empty, string.Empty).Id;
                }

                var call = Calls.FirstOrDefault(c => c.User == login && c.Id == path[5]);
                if (call == null)
                {
                    exchange.Status = 404;
                    return string.Empty;
                }

                return string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Call xmlns=\"http://schema.broadsoft.com/xsi\"><callId>{0}</callId><personality>{1}</personality><state>{2}</state>"
                    + "<remoteParty><name>{3}</name><address>tel:{4}</address></remoteParty></Call>", call.Id, call.Personality, call.State, SecurityElement.Escape(call.Name), SecurityElement.Escape(call.Number));
            }
        }

        private static Dictionary<string, string> Parse(string form)
        {
            return form.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p.Length > 1 ? p[1] : string.Empty));
        }

        private static string Header(Exchange exchange, string name)
        {
            string value;
            return exchange.Headers.TryGetValue(name, out value) ? value : null;
        }

        private Call Add(string user, string personality, string number, string name, string own)
        {
            var call = new Call { Id = "call" + Interlocked.Increment(ref _lastId), User = user, Personality = personality, State = "Alerting", Number = number, Name = name ?? string.Empty, Own = own ?? string.Empty };
            lock (Calls)
                Calls.Add(call);
            Changed(call);
            return call;
        }

        private string Change(string id, string state)
        {
            Call call;
            lock (Calls)
            {
                call = Calls.First(c => c.Id == id);
                call.State = state;
                if (state == null)
                    Calls.Remove(call);
            }

            Changed(call);
            return id;
        }

        private void Changed(Call call)
        {
            Console.WriteLine("{0} of {1}: {2} {3} {4} {5}", call.Id, call.User, call.Personality, call.Number, call.Name, call.State ?? "hung up");
            Notify(call);
        }
    }
}
