// Stand-in for RingCentral's C# SDK (not served by NuGet): only the members that RingCentralAPI calls.
using RingCentral.Subscription;

namespace RingCentral
{
    public class SDK
    {
        /// <summary>
        /// appName and appVersion are ignored here.
        /// </summary>
        public SDK(string appKey, string appSecret, string server, string appName, string appVersion)
        {
            Platform = new Platform(appKey, appSecret, server);
        }

        public Platform Platform { get; private set; }

        public SubscriptionService CreateSubscription()
        {
            return new SubscriptionService(Platform);
        }
    }
}
