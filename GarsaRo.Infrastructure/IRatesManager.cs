/*
 * Declares rate lookups by phone number or country prefix: the manager's methods take the client
 * to answer and return nothing.
 */
namespace GarsaRo.Infrastructure
{
    public interface IRatesClient
    {
        /// <summary>
        /// Each client callback carries the number or prefix it answers, so one client can tell
        /// several answers apart.
        /// </summary>
        void onRatesNumber( string number, CRnumber data );
        void onRatesCountry( string prefix, CRcountry data );
    }

    public interface IRatesManager
    {
        void getRatesNumber( IRatesClient cli, string number );
        void getRatesCountry( IRatesClient cli, string prefix );
    }
}
