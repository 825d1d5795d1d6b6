/*
 * Checks that BriaMessageParser turns an HTTP-style reply with an XML call status body into its
 * message type, status type, transaction id, content length and a nested Data tree. Each test
 * builds the reply with Reply and parses it with Parse. It then walks Data as an ArrayList of call
 * Hashtables. Each call's "participants" entry is an ArrayList of participant Hashtables, and
 * every leaf value is expected back as a string.
 */
using System.Collections;
using PrineFen.Integration.BriaSDK;
using Xunit;

namespace MeltafenBriaIntegration.Tests
{
    public class BriaMessageParserTests
    {
        /// <summary>
        /// One call, off hold, with one ringing participant; the numeric elements are expected back
        /// verbatim as strings, not converted.
        /// </summary>
        private const string OneCall =
            "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n" +
            "<status type=\"call\">\r\n" +
            " <call>\r\n  <id>7</id>\r\n  <holdStatus>offHold</holdStatus>\r\n" +
            "  <participants>\r\n   <participant>\r\n" +
            "    <number>5551234</number>\r\n    <displayName>Alice Example</displayName>\r\n" +
            "    <state>ringing</state>\r\n    <timeInitiated>1700000000</timeInitiated>\r\n" +
            "   </participant>\r\n  </participants>\r\n </call>\r\n" +
            "</status>";

        /// <summary>
        /// Two calls in a fixed order, the first held and connected, the second ringing, so the
        /// test can check that the ArrayList keeps document order.
        /// </summary>
        private const string TwoCalls =
            "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n" +
            "<status type=\"call\">\r\n" +
            " <call>\r\n  <id>7</id>\r\n  <holdStatus>localHold</holdStatus>\r\n" +
            "  <participants>\r\n   <participant>\r\n" +
            "    <number>5551234</number>\r\n    <displayName>Alice Example</displayName>\r\n" +
            "    <state>connected</state>\r\n    <timeInitiated>1700000000</timeInitiated>\r\n" +
            "   </participant>\r\n  </participants>\r\n </call>\r\n" +
            " <call>\r\n  <id>8</id>\r\n  <holdStatus>offHold</holdStatus>\r\n" +
            "  <participants>\r\n   <participant>\r\n" +
            "    <number>5559876</number>\r\n    <displayName>Bob</displayName>\r\n" +
            "    <state>ringing</state>\r\n    <timeInitiated>1700000100</timeInitiated>\r\n" +
            "   </participant>\r\n  </participants>\r\n </call>\r\n" +
            "</status>";

        [Fact]
        public void ReplyWithOneCallGivesOneCallWithItsParticipant()
        {
            var parser = Parse(Reply("12", OneCall));

            Assert.Equal(BriaMessageParser.ApiMessageType.Response, parser.MessageType);
            Assert.Equal(BriaMessageParser.ApiStatusType.CallStatus, parser.StatusType);
            Assert.Equal("12", parser.TransactionID);
            // Reply writes OneCall.Length into the Content-Length header, so this checks the
            // parser reports that count; the body is plain ASCII, so its character and byte counts
            // are equal.
            Assert.Equal(OneCall.Length, parser.ContentLength);

            var calls = Assert.IsType<ArrayList>(parser.Data);
            // Assert.Single fails unless there is exactly one call, and IsType fails on any other
            // element type, so the shape of Data is checked along with the values.
            var call = Assert.IsType<Hashtable>(Assert.Single(calls));
            Assert.Equal("7", call["id"]);
            Assert.Equal("offHold", call["holdStatus"]);
            var participant = Assert.IsType<Hashtable>(Assert.Single(Assert.IsType<ArrayList>(call["participants"])));
            Assert.Equal("5551234", participant["number"]);
            Assert.Equal("Alice Example", participant["displayName"]);
            Assert.Equal("ringing", participant["state"]);
            Assert.Equal("1700000000", participant["timeInitiated"]);
        }

        [Fact]
        public void ReplyWithTwoCallsGivesBothCallsInOrder()
        {
            var parser = Parse(Reply("13", TwoCalls));

            Assert.Equal(BriaMessageParser.ApiMessageType.Response, parser.MessageType);
            Assert.Equal(BriaMessageParser.ApiStatusType.CallStatus, parser.StatusType);

            var calls = Assert.IsType<ArrayList>(parser.Data);
            Assert.Equal(2, calls.Count);

            // Index 0 must be the first call element in the XML, id 7; if the calls were
            // reordered, this and the id 8 check below would fail.
            var held = (Hashtable)calls[0];
            Assert.Equal("7", held["id"]);
            Assert.Equal("localHold", held["holdStatus"]);
            Assert.Equal("connected", ((Hashtable)((ArrayList)held["participants"])[0])["state"]);

            var ringing = (Hashtable)calls[1];
            Assert.Equal("8", ringing["id"]);
            Assert.Equal("offHold", ringing["holdStatus"]);
            var participant = (Hashtable)Assert.Single((ArrayList)ringing["participants"]);
            Assert.Equal("Bob", participant["displayName"]);
            Assert.Equal("ringing", participant["state"]);
        }

        private static BriaMessageParser Parse(string message)
        {
            // The tests read the properties only after ParseMessage has returned, so every
            // assertion sees parsed values rather than the state left by the constructor.
            var parser = new BriaMessageParser(message);
            parser.ParseMessage();
            return parser;
        }

        private static string Reply(string transactionId, string content)
        {
            // A 200 response with a blank line between headers and body. For example, Reply("12",
            // OneCall) carries "Transaction-ID: 12", which the first test expects back as
            // TransactionID.
            return "HTTP/1.1 200 OK\r\nTransaction-ID: " + transactionId + "\r\nContent-Type: application/xml\r\nContent-Length: " +
                   content.Length + "\r\n\r\n" + content;
        }
    }
}
