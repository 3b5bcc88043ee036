using System;
using System.ComponentModel.Composition;
using System.Globalization;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.User
{
    /// <summary>
    /// Writes the balance text (bt) the dial pad shows from the amount (bv) and the currency (bc)
    /// of the server's answer: the amount in the number format MoneyFormatter, with MoneySeparator
    /// as decimal separator, then the currency. 12.5 in EUR gives "12.50 EUR".
    /// </summary>
    [Export(typeof(ICurrencyFormatter)), PartCreationPolicy(CreationPolicy.Shared)]
    public class CurrencyFormatter : ICurrencyFormatter
    {
        private string mMoneyFormatter = "0.00";
        private string mMoneySeparator = ".";

        public string MoneyFormatter
        {
            get { return mMoneyFormatter; }
            set { mMoneyFormatter = value; }
        }

        public string MoneySeparator
        {
            get { return mMoneySeparator; }
            set { mMoneySeparator = value; }
        }

        public void ProcessBalanceResponse(CBalance aResp)
        {
            NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            nfi.NumberDecimalSeparator = mMoneySeparator;
            aResp.bt = aResp.bv.ToString(mMoneyFormatter, nfi);
            if (!String.IsNullOrEmpty(aResp.bc))
                aResp.bt += " " + aResp.bc;
        }
    }
}
