/*
 * Direction of a call as set in the CallData passed to OnNotify.
 */
namespace Entities.CallCenter.Classes
{
    public enum CallDirection
    {
        Inbound,
        Outbound,
        Both
    }
}
