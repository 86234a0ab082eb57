/*
 * Plain data handed to OnNotify for one call: its direction and the other party's number and name.
 */
namespace Entities.CallCenter.Classes
{
    public class CallData
    {
        public CallDirection CallDirection { get; set; }

        public string CallerName { get; set; }

        public string PhoneNumber { get; set; }
    }
}
