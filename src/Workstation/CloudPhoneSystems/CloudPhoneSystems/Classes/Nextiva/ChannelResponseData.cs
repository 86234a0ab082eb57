/*
 * Holds the channel ID and expiry read back from an XSI Channel element by XmlSerializer.
 * IsNullable false means a null instance is not written with xsi:nil.
 */
using System;
using System.Xml.Serialization;

namespace CloudPhoneSystems.Classes.Nextiva
{
    [Serializable]
    [XmlType("Channel")]
    [XmlRoot(ElementName = "Channel", Namespace = "http://schema.broadsoft.com/xsi", IsNullable = false)]
    public class ChannelResponseData
    {
        [XmlElement("channelId")]
        public string ChannelId { get; set; }

        [XmlElement("expires")]
        public int Expires { get; set; }
    }
}
