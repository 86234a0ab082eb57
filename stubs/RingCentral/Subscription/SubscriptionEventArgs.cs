// Stand-in for RingCentral's C# SDK: what a subscription event carries.
using System;

namespace RingCentral.Subscription
{
    public class SubscriptionEventArgs : EventArgs
    {
        public SubscriptionEventArgs(object message)
        {
            Message = message;
        }

        public object Message { get; private set; }
    }
}
