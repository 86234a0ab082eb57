/*
 * Parses an XSI call event document once and derives caller details from it on demand. The
 * constructor keeps only the root element. Each property then walks eventData, call and
 * remoteParty under the XSI namespace on every read, so nothing is cached. Missing elements give
 * an empty string, null or CallDirection.Both rather than an exception.
 */
using System;
using System.Xml.Linq;
using Entities.CallCenter.Classes;

namespace CloudPhoneSystems.Classes.Nextiva
{
    public class CallEventData
    {
        private readonly XNamespace _xsiNamespace;
        private readonly XElement _rootNode;
        private readonly XNamespace _schemaInstanceNamespace;

        public CallEventData(string data)
        {
            // XDocument.Parse throws XmlException for malformed text, so invalid event data fails
            // at construction rather than on a later property read.
            var xmlData = XDocument.Parse(data);
            // Every element lookup below qualifies its name with this namespace, so an element in
            // any other namespace is not found.
            _xsiNamespace = "http://schema.broadsoft.com/xsi";
            _schemaInstanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";
            _rootNode = xmlData.Root;
        }

        public string XML 
        {
            get
            {
                return _rootNode.Value;
            }
        }

        public string EventId
        {
            get
            {
                // An event without an eventID element yields an empty string rather than null.
                var eventIdNode = _rootNode.Element(_xsiNamespace + "eventID");
                if (eventIdNode != null)
                    return eventIdNode.Value;
                else
                    return string.Empty;
            }
        }

        public CallDirection CallDirection
        {
            get
            {
                var eventData = _rootNode.Element(_xsiNamespace + "eventData");
                if (eventData != null)
                {
                    // The type attribute is xsi:type from the XML Schema instance namespace, not
                    // the XSI namespace used for the elements.
                    var typeAtt = eventData.Attribute(_schemaInstanceNamespace + "type");
                    if (typeAtt == null)
                        return CallDirection.Both;

                    string eventType = typeAtt.Value;
                    // This is a substring match, so a prefixed value such as
                    // "xsi:CallReceivedEvent" still maps to Inbound. A type matching neither name
                    // falls through to Both.
                    if (eventType.Contains("CallReceivedEvent"))
                        return CallDirection.Inbound;
                    if (eventType.Contains("OriginatedEvent"))
                        return CallDirection.Outbound;
                }
                return CallDirection.Both;
            }
        }

        public XElement RemotePartyElement
        {
            get
            {
                // Returns null as soon as eventData or call is missing, which lets PhoneNumber and
                // CallerName stop early through the ?. operator.
                var eventData = _rootNode.Element(_xsiNamespace + "eventData");
                if (eventData == null)
                    return null;

                var call = eventData.Element(_xsiNamespace + "call");
                if (call == null)
                    return null;

                var remoteParty = call.Element(_xsiNamespace + "remoteParty");

                return remoteParty;
            }
        }

        public string PhoneNumber
        {
            get
            {
                var addressNode = RemotePartyElement?.Element(_xsiNamespace + "address");
                if (addressNode == null)
                    return string.Empty;

                string address = addressNode.Value;
                // Strips every "tel:" and "+", so "tel:+15550100" becomes "15550100".
                return address.Replace("tel:", "").Replace("+", "");
            }
        }

        public string CallerName
        {
            get
            {
                var callerNode = RemotePartyElement?.Element(_xsiNamespace + "name");
                if (callerNode == null)
                    return string.Empty;

                return callerNode.Value;
            }
        }
    }
}
