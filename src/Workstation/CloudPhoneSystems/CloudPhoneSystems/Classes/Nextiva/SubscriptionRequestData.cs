/*
 * Serializes to an XSI Subscription element. NextivaAPI.CreateSubscriptionRequest fills it for
 * "Advanced Call" events on a User target, with expiry 10000 and the current channel set ID.
 */
using System;
using System.Xml.Serialization;

namespace CloudPhoneSystems.Classes.Nextiva
{
    [Serializable]
    [XmlRoot("Subscription", Namespace = "http://schema.broadsoft.com/xsi")]
    public class SubscriptionRequestData
    {
        [XmlElement("targetIdType")]
        public string TargetIdType { get; set; }

        [XmlElement("event")]
        public string Event { get; set; }

        [XmlElement("expires")]
        public int Expires { get; set; }

        [XmlElement("channelSetId")]
        public string ChannelSetId { get; set; }

        [XmlElement("applicationId")]
        public string ApplicationId { get; set; }
    }
}
