/*
 * Takes a CBalance response and exposes settable money format and separator strings.
 */
namespace GarsaRo.Infrastructure
{
	public interface ICurrencyFormatter
	{
		void ProcessBalanceResponse(CBalance aResp);
		string MoneyFormatter { get; set; }
		string MoneySeparator { get;  set; }
	}
}
