// Stand-in for RingCentral's C# SDK: the platform, which signs in with OAuth and sends the REST requests.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using RingCentral.Http;

namespace RingCentral
{
    public class Platform
    {
        private readonly string _appKey;
        private readonly string _appSecret;
        private readonly string _server;
        private string _accessToken;

        public Platform(string appKey, string appSecret, string server)
        {
            _appKey = appKey;
            _appSecret = appSecret;
            _server = server;
        }

        public string AuthorizeUri(string redirectUri, string state)
        {
            return string.Format("{0}/restapi/oauth/authorize?response_type=code&client_id={1}&redirect_uri={2}&state={3}",
                _server, Uri.EscapeDataString(_appKey), Uri.EscapeDataString(redirectUri), Uri.EscapeDataString(state));
        }

        public void Authenticate(string code, string redirectUri)
        {
            var form = string.Format("grant_type=authorization_code&code={0}&redirect_uri={1}",
                Uri.EscapeDataString(code ?? string.Empty), Uri.EscapeDataString(redirectUri));
            var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(_appKey + ":" + _appSecret));
            var answer = Send("POST", "/restapi/oauth/token", form, "application/x-www-form-urlencoded", "Basic " + basic);
            // Only access_token is kept. RingCentral's SDK also keeps the refresh token and
            // expiry; nothing here renews the token.
            _accessToken = (string)JObject.Parse(answer)["access_token"];
        }

        public ApiResponse Post(Request request)
        {
            return new ApiResponse(Send("POST", request.Url, request.Json));
        }

        internal string Send(string method, string url, string body = null, string contentType = "application/json", string authorization = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(_server), url));
            request.Method = method;
            request.Headers.Add("Authorization", authorization ?? "Bearer " + _accessToken);
            if (body != null)
            {
                request.ContentType = contentType;
                var bytes = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
