/*
 * Checks pure parsing and ordering rules from the common library: how ContactExtractor splits a
 * SIP contact header, which status changes ChatMessage.UpgradeStatus accepts, and which label
 * DateTranslator gives by how far back a date lies.
 */
using System;
using RennoZa.Common.Chat;
using RennoZa.Common.Contacts;
using RennoZa.Common.DataTypes;
using Xunit;

namespace GarsaRo.Tests.Common
{
    public class ParserRulesTests
    {
        [Fact]
        public void ContactExtractor_SplitsNameIdentAndDomain()
        {
            // A quoted display name, then sip:ident@domain inside angle brackets; the parameters
            // after the semicolon are dropped, and IsInt stays false without the int prefix.
            ContactExtractor ce = new ContactExtractor("\"Ann\" <sip:ann@example.com;transport=tcp>");
            Assert.Equal("Ann", ce.Username);
            Assert.Equal("ann", ce.Ident);
            Assert.Equal("example.com", ce.Domain);
            Assert.False(ce.IsInt);
        }

        [Fact]
        public void ContactExtractor_PhoneNumberLosesUserPhoneAndIntPrefix()
        {
            // The int prefix is removed from the ident and sets IsInt, and ;user=phone doesn't end
            // up in the domain.
            ContactExtractor ce = new ContactExtractor("<sip:int4915@example.com;user=phone>");
            Assert.Equal("4915", ce.Ident);
            Assert.Equal("example.com", ce.Domain);
            Assert.True(ce.IsInt);
            // No quoted name: an internal number shows as its own name.
            Assert.Equal("4915", ce.Username);
        }

        /// <summary>
        /// Accepted moves go one step forward along n/a, New, Read, Displayed or Sent, Confirmed,
        /// Displayed; going back, as from Displayed to Confirmed, or jumping from n/a to Read is
        /// refused and leaves Status unchanged.
        /// </summary>
        [Theory]
        [InlineData("n/a", "New", true)]
        [InlineData("New", "Read", true)]
        [InlineData("Read", "Displayed", true)]
        [InlineData("Sent", "Confirmed", true)]
        [InlineData("Confirmed", "Displayed", true)]
        [InlineData("Displayed", "Confirmed", false)]
        [InlineData("Read", "New", false)]
        [InlineData("n/a", "Read", false)]
        public void ChatMessage_StatusOnlyMovesForward(string from, string to, bool moves)
        {
            ChatMessage cm = new ChatMessage();
            cm.Status = from;
            Assert.Equal(moves, cm.UpgradeStatus(to));
            Assert.Equal(moves ? to : from, cm.Status);
        }

        [Fact]
        public void DateTranslator_LabelsRecentDays()
        {
            // A time today gives HH:mm, but passing false gives the today label; yesterday gives
            // its label, three days back gives the weekday name, and 400 days back gives the short
            // date.
            DateTime today = DateTime.Today;
            Assert.Equal(today.AddHours(9).AddMinutes(5).ToString("HH:mm"), DateTranslator.getFormatted(today.AddHours(9).AddMinutes(5)));
            Assert.Equal(DateTranslator.TODAY_STRING, DateTranslator.getFormatted(today, false));
            Assert.Equal(DateTranslator.YESTERDAY_STRING, DateTranslator.getFormatted(today.AddDays(-1)));
            Assert.Equal(today.AddDays(-3).DayOfWeek.ToString(), DateTranslator.getFormatted(today.AddDays(-3).AddHours(20)));
            Assert.Equal(today.AddDays(-400).ToShortDateString(), DateTranslator.getFormatted(today.AddDays(-400)));
        }
    }
}
