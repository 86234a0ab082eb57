// Stand-in for RingCentral's C# SDK: the answer to a REST request.
namespace RingCentral.Http
{
    public class ApiResponse
    {
        public ApiResponse(string body)
        {
            Body = body;
        }

        public string Body { get; private set; }
    }
}
