/*
 * Maps an XSI EventResponse root. EventId has no XmlElement attribute, so it binds to an element
 * named EventId.
 */
using System;
using System.Xml.Serialization;

namespace CloudPhoneSystems.Classes.Nextiva
{
    [Serializable]
    [XmlRoot("EventResponse", Namespace = "http://schema.broadsoft.com/xsi")]
    public class EventResponseData
    {
      public string EventId { get; set; }
    }
}
