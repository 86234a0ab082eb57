// Stand-in for RingCentral's C# SDK: a REST request, its URL relative to the server and its JSON body.
namespace RingCentral.Http
{
    public class Request
    {
        public Request(string url, string json)
        {
            Url = url;
            Json = json;
        }

        public string Url { get; private set; }

        public string Json { get; private set; }
    }
}
