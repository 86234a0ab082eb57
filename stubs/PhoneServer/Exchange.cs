// Stand-in for the cloud phone services: one HTTP request and what is answered to it.
using System.Collections.Generic;

namespace PhoneServer
{
    public class Exchange
    {
        public string Method { get; set; }

        public string[] Path { get; set; }

        public Dictionary<string, string> Query { get; set; }

        public Dictionary<string, string> Headers { get; set; }

        public string Body { get; set; }

        public int Status { get; set; }

        public string Location { get; set; }
    }
}
