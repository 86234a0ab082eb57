/*
 * Tracks one polled call: its ID, its notification status and the last poll that listed it.
 */
using System;

namespace CloudPhoneSystems.Classes
{
    public class ActiveCall
    {
        public string ID { get; set; }

        public bool NotificationSent { get; set; }

        public Guid TrackingUID { get; set; }
    }
}
