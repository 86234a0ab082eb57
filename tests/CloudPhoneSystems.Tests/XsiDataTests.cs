/*
 * Unit tests for the XSI data classes. One test feeds event XML built by the Event helper into
 * CallEventData and checks the parsed fields and call direction. The other writes a channel
 * request with XmlCustomSerializer and reads a channel response back with it.
 */
using CloudPhoneSystems.Classes.Nextiva;
using Entities.CallCenter.Classes;
using Xunit;

namespace CloudPhoneSystems.Tests
{
    public class XsiDataTests
    {
        /// <summary>
        /// Builds an event whose eventData carries the given type name. The xsi1 prefix is bound to
        /// the XML Schema instance namespace, so xsi1:type is the standard type attribute that
        /// selects the event kind.
        /// </summary>
        private static string Event(string type)
        {
            return "<xsi:Event xmlns:xsi=\"http://schema.broadsoft.com/xsi\" xmlns:xsi1=\"http://www.w3.org/2001/XMLSchema-instance\">"
                + "<xsi:eventID>e-1</xsi:eventID><xsi:eventData xsi1:type=\"xsi:" + type + "\"><xsi:call><xsi:remoteParty>"
                + "<xsi:name>Ann Lee</xsi:name><xsi:address>tel:+16505550101</xsi:address></xsi:remoteParty></xsi:call></xsi:eventData></xsi:Event>";
        }

        [Fact]
        public void CallEventDataReadsTheEventAndItsDirection()
        {
            var inbound = new CallEventData(Event("CallReceivedEvent"));
            Assert.Equal("e-1", inbound.EventId);
            Assert.Equal(CallDirection.Inbound, inbound.CallDirection);
            // The expected number drops the "tel:+" prefix that appears in the address element.
            Assert.Equal("16505550101", inbound.PhoneNumber);
            Assert.Equal("Ann Lee", inbound.CallerName);
            Assert.Equal(CallDirection.Outbound, new CallEventData(Event("CallOriginatedEvent")).CallDirection);
            Assert.Equal(CallDirection.Both, new CallEventData(Event("CallReleasedEvent")).CallDirection);

            // An event with no call element must yield empty strings rather than null for the
            // number and name.
            var noCall = new CallEventData("<xsi:Event xmlns:xsi=\"http://schema.broadsoft.com/xsi\"><xsi:eventID>e-2</xsi:eventID></xsi:Event>");
            Assert.Equal(string.Empty, noCall.PhoneNumber);
            Assert.Equal(string.Empty, noCall.CallerName);
        }

        [Fact]
        public void XmlCustomSerializerWritesRequestsAndReadsResponses()
        {
            var xml = XmlCustomSerializer.SerializeData(new CreateChannelRequest { ChannelSetId = "set-1", Priority = 1, Weight = 50, Expires = 5000 });
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?><Channel ", xml);
            // The namespace is checked with Contains because the text between the opening
            // "<Channel " and the first child element is not pinned, so other attributes may
            // appear there.
            Assert.Contains(" xmlns=\"http://schema.broadsoft.com/xsi\"", xml);
            // Child elements must appear in this exact order: channelSetId, priority, weight,
            // expires.
            Assert.EndsWith("><channelSetId>set-1</channelSetId><priority>1</priority><weight>50</weight><expires>5000</expires></Channel>", xml);

            var channel = XmlCustomSerializer.DeserializeData<ChannelResponseData>(
                "<Channel xmlns=\"http://schema.broadsoft.com/xsi\"><channelId>c-1</channelId><expires>3600</expires></Channel>");
            Assert.Equal("c-1", channel.ChannelId);
            // The expires text is read into a number, so 3600 is compared as an integer.
            Assert.Equal(3600, channel.Expires);
        }
    }
}
