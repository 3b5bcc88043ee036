/*
 * Checks PresenceDecoder.DecodePresenceLine on PIDF presence XML bodies. Each complete presence
 * document with a SIP address yields one ContactStatus, in body order, holding the user part of
 * the address, a contact state from the basic element, the status text and two timestamps. Missing
 * text and dates fall back to an empty line and 1900-01-01 01:01:01, and incomplete or non-SIP
 * blocks are skipped.
 */
using System;
using System.Collections.Generic;
using GarsaRo.Modules.Contacts;
using RennoZa.Common.Contacts;
using RennoZa.Common.Enumerations;
using Xunit;

namespace GarsaRo.Tests.Contacts
{
    public class PresenceDecoderTests
    {
        /// <summary>
        /// Builds one presence document with a single tuple; extra is placed inside the tuple after
        /// status, where the text, timestamp, alc and contact elements used below go.
        /// </summary>
        static string Block(string entity, string basic, string extra = "")
        {
            return "<presence xmlns=\"urn:ietf:params:xml:ns:pidf\" entity=\"" + entity + "\">" +
                   "<tuple id=\"t1\"><status><basic>" + basic + "</basic></status>" + extra + "</tuple></presence>";
        }

        static List<ContactStatus> Decode(string body)
        {
            // The result is cast to a list, so any other return type fails the cast.
            return (List<ContactStatus>)new PresenceDecoder().DecodePresenceLine(body);
        }

        [Fact]
        public void NotifyBody_GivesOneStatusPerPresenceDocument()
        {
            // Two documents follow a single XML declaration in one body.
            string body = "<?xml version=\"1.0\"?>" +
                Block("sip:alice@example.com", "open",
                      "<text>In a meeting</text><timestamp>2020-05-01T10:00:00Z</timestamp><alc>2021-02-03T04:05:06Z</alc>") +
                Block("sip:bob@example.com", "closed");

            List<ContactStatus> res = Decode(body);

            Assert.Equal(2, res.Count);
            // ContactID is only the user part before the @.
            Assert.Equal("alice", res[0].ContactID);
            Assert.Equal(EnumContactState.Online, res[0].Status);
            Assert.Equal("In a meeting", res[0].StatusLine);
            // Dates are compared in UTC, so the time zone of the test host doesn't change the
            // result.
            Assert.Equal(new DateTime(2020, 5, 1, 10, 0, 0, DateTimeKind.Utc), res[0].StatusLineTime.ToUniversalTime());
            Assert.Equal(new DateTime(2021, 2, 3, 4, 5, 6, DateTimeKind.Utc), res[0].AvatarLC.ToUniversalTime());
            Assert.Equal("bob", res[1].ContactID);
            Assert.Equal(EnumContactState.Offline, res[1].Status);
        }

        [Theory]
        [InlineData("push", EnumContactState.Push)]
        [InlineData("", EnumContactState.Offline)]
        public void BasicState_MapsToContactState(string basic, EnumContactState expected)
        {
            Assert.Equal(expected, Decode(Block("sip:carol@example.com", basic))[0].Status);
        }

        [Fact]
        public void MissingTextAndDates_GiveEmptyLineAnd1900Stamps()
        {
            ContactStatus st = Decode(Block("sip:dave@example.com", "open"))[0];

            Assert.Equal("", st.StatusLine);
            // Missing dates give 1900-01-01 01:01:01, not DateTime.MinValue.
            Assert.Equal(new DateTime(1900, 1, 1, 1, 1, 1), st.StatusLineTime);
            Assert.Equal(new DateTime(1900, 1, 1, 1, 1, 1), st.AvatarLC);
        }

        [Fact]
        public void AvatarDateOfYearOne_IsReadAsYear1900()
        {
            // An alc date in year one is raised to 1900, read in UTC.
            ContactStatus st = Decode(Block("sip:erin@example.com", "open", "<alc>0001-01-01T00:00:00</alc>"))[0];

            Assert.Equal(1900, st.AvatarLC.ToUniversalTime().Year);
        }

        [Fact]
        public void BlocksWithoutSipAddressOrEnd_AreDropped()
        {
            // A tel: entity and a last block without its closing presence tag both give no status.
            string body = Block("tel:12345", "open") +
                          Block("sip:frank@example.com", "open") +
                          "<presence entity=\"sip:gina@example.com\"><tuple id=\"t1\"><status><basic>open</basic></status></tuple>";

            List<ContactStatus> res = Decode(body);

            Assert.Single(res);
            Assert.Equal("frank", res[0].ContactID);
        }

        [Fact]
        public void AtSignBeforeSipScheme_StillGivesAddress()
        {
            // With an entity that is not sip:, a sip address in a contact element still supplies
            // the id.
            List<ContactStatus> res = Decode(Block("pres:hank@example.com", "open", "<contact>sip:hank@example.com</contact>"));

            Assert.Single(res);
            Assert.Equal("hank", res[0].ContactID);
        }
    }
}
