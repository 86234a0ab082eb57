/*
 * Builds HttpWebRequests for the XSI API. Each public method passes its HTTP verb to
 * CreateRequest, which prefixes the relative path with the base URL, sets XML content headers and
 * adds a Basic Authorization header built from the login and password. Callers supply only the
 * path after the base URL and send the request themselves.
 */
using System;
using System.Net;
using System.Text;

namespace CloudPhoneSystems.Classes.Nextiva
{
    class CreateHttpRequest
    {
        /// <summary>
        /// Read once when the class is first used. The value is joined to paths directly, so it
        /// needs a trailing slash, as the fallback has.
        /// </summary>
        private static readonly string BASEURL = System.Configuration.ConfigurationManager.AppSettings["NextivaUrl"] ?? "https://cp2.nextiva.com/";
        public static HttpWebRequest WithPostMethod(string url, string login, string password)
        {
            return CreateRequest(login, password, url, "POST");
        }

        public static HttpWebRequest WithPutMethod(string url, string login, string password)
        {
            return CreateRequest(login, password, url, "PUT");
        }

        public static HttpWebRequest WithDeleteMethod(string url, string login, string password)
        {
            return CreateRequest(login, password, url, "DELETE");
        }

        public static HttpWebRequest WithGetMethod(string url, string login, string password)
        {
            return CreateRequest(login, password, url, "GET");
        }

        /// <summary>
        /// Takes login and password before url, the reverse of the public wrappers, which reorder
        /// their arguments to match.
        /// </summary>
        private static HttpWebRequest CreateRequest(string login, string password, string url, string method)
        {
            HttpWebRequest request = WebRequest.Create(string.Format("{0}{1}", BASEURL, url)) as HttpWebRequest;
            request.ContentType = "application/xml;charset=UTF-8";
            request.Accept = "application/xml";
            request.Method = method;

            // Basic scheme: the Base64 of the UTF-8 bytes of "login:password", added to every
            // request up front rather than after a challenge.
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", login, password)));
            request.Headers.Add("Authorization", string.Format("Basic {0}", credentials));
            return request;
        }
    }
}
