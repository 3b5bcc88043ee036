using System.IO;
using System.Text.RegularExpressions;
using GarsaRo.Infrastructure;
using Xunit;

namespace GarsaRo.Tests.Infrastructure
{
    public class HashAndPathTests
    {
        // The device header and the SIP instance id: MD5 of "login:user-agent" as lower-case hex
        // in 8-4-4-4-12 groups, over the UTF-8 bytes.
        [Theory]
        [InlineData("alice:GarsaRo", "25dae8c6-7e3e-36cc-2cf7-23796b5806ff")]
        [InlineData("\u017eiga:GarsaRo", "4141e567-71e1-8eb9-a8fc-654a4be8257a")]
        public void Md5Hasher_FormatsDeviceId(string input, string expected)
        {
            Assert.Equal(expected, Md5Hasher.getHashFormated(input));
        }

        // Per-user folder and avatar names: the same user and key give the same name, other users
        // or keys another one, and no name holds a character a file name can't.
        [Fact]
        public void StringCipher_EncryptPath_IsStableAndFileNameSafe()
        {
            string name = StringCipher.EncryptPath("alice/../x:1", "GarsaRo");

            Assert.Equal(name, StringCipher.EncryptPath("alice/../x:1", "GarsaRo"));
            Assert.NotEqual(name, StringCipher.EncryptPath("bob", "GarsaRo"));
            Assert.NotEqual(name, StringCipher.EncryptPath("alice/../x:1", "Other"));
            Assert.Matches(new Regex("^[0-9a-f]+$"), name);
            Assert.Equal(-1, name.IndexOfAny(Path.GetInvalidFileNameChars()));
        }
    }
}
