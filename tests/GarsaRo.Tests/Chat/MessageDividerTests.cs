using System.Collections.Generic;
using System.Linq;
using GarsaRo.Modules.Chat;
using Xunit;

namespace GarsaRo.Tests.Chat
{
    /// <summary>
    /// How a message line is cut into text and emoticons (MessageConverter.getInlines without the
    /// WPF inlines), over the emoticon library with its images from the module's resources.
    /// </summary>
    public class MessageDividerTests
    {
        [Fact]
        public void Line_IsCutIntoTextAndEmoticonsInOrder_AliasesIncluded()
        {
            EmotLib lib = new EmotLib();
            MessageDivider md = new MessageDivider();
            md.Divide(lib, "hi <lol> and 8) x", 0);
            List<MessageDivider> parts = new List<MessageDivider>();
            md.Linearize(parts);

            Assert.Equal(new[] { false, true, false, true, false }, parts.Select(p => p.HasEmot));
            Assert.Equal(new[] { "hi ", " and ", " x" }, parts.Where(p => !p.HasEmot).Select(p => p.Text));
            Assert.Equal(52, lib.emotDict.Count);
        }
    }
}
