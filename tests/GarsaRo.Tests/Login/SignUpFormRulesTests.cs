using GarsaRo.Modules.Login;
using Xunit;

namespace GarsaRo.Tests.Login
{
    public class SignUpFormRulesTests
    {
        // Create by name: Create opens only for a valid name and e-mail and two equal passwords of
        // six or more characters.
        [Fact]
        public void CreateByName_NeedsValidFieldsAndEqualPasswords()
        {
            LoginCreateModel model = new LoginCreateModel();
            model.UserName = "alice.b_1";
            model.UserEmail = "alice@example.org";
            model.Password = "secret1";
            model.Password2 = "secret2";
            Assert.False(model.CreateEnabled);

            model.Password2 = "secret1";
            Assert.True(model.CreateEnabled);

            model.UserName = "1alice";
            Assert.False(model.UsernameValid);
            Assert.False(model.CreateEnabled);
        }

        // Confirm by phone: the SMS code is exactly four characters.
        [Theory]
        [InlineData("123", false)]
        [InlineData("1234", true)]
        [InlineData("12345", false)]
        public void ConfirmByPhone_CodeHasFourCharacters(string code, bool enabled)
        {
            LoginConfirmByPhoneModel model = new LoginConfirmByPhoneModel();
            model.ConfirmationCode = code;
            Assert.Equal(enabled, model.CreateEnabled);
        }
    }
}
