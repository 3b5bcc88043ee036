using GarsaRo.Infrastructure;
using GarsaRo.Modules.User;
using Xunit;

namespace GarsaRo.Tests.User
{
    /// <summary>
    /// The balance text the dial pad shows (the User module's BalanceManager hands each answer to the formatter
    /// before its clients).
    /// </summary>
    public class CurrencyFormatterTests
    {
        [Fact]
        public void Balance_TextFromAmountAndCurrency_InTheSetFormat()
        {
            CurrencyFormatter formatter = new CurrencyFormatter();
            CBalance balance = new CBalance();
            balance.bt = "$12.5";
            balance.bv = 12.5;
            balance.bc = "EUR";

            formatter.ProcessBalanceResponse(balance);
            Assert.Equal("12.50 EUR", balance.bt);

            formatter.MoneySeparator = ",";
            formatter.ProcessBalanceResponse(balance);
            Assert.Equal("12,50 EUR", balance.bt);
        }
    }
}
