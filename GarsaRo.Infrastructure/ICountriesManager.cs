/*
 * Country lookup contract: finds the ISO code for a number, and for an ISO code its flag image,
 * calling code, formatted code, name and country object; CurrISO holds the current country.
 */
using System.Windows.Media.Imaging;

namespace GarsaRo.Infrastructure
{
    public interface ICountriesManager
    {
        string getIsoNo(string num);
        BitmapSource getFlagIso(string iso);
        string getCCIso(string iso);
        string getNoCCNumber(string num);
        string getCCFormattedIso(string iso);
        string getNameIso(string iso);
        object getCountryIso(string iso);
        string CurrISO { get; set;}
        string CurrCC { get; }
        System.Collections.Generic.List<string> getIsos();
    }
}
