/*
 * Serializes to an XSI Channel element. NextivaAPI.GetChannelData fills it with a new GUID channel
 * set ID, priority 1, weight 50 and expiry 5000.
 */
using System;
using System.Xml.Serialization;

namespace CloudPhoneSystems.Classes.Nextiva
{
    [Serializable]
    [XmlRoot("Channel", Namespace = "http://schema.broadsoft.com/xsi")]
    public class CreateChannelRequest
    {
        [XmlElement("channelSetId")]
        public string ChannelSetId { get; set; }

        [XmlElement("priority")]
        public int Priority { get; set; }

        [XmlElement("weight")]
        public int Weight { get; set; }

        [XmlElement("expires")]
        public int Expires { get; set; }
    }
}
