/*
 * Contract for a request object that WebSynch runs on a worker thread by calling processRequest.
 */
namespace GarsaRo.Modules.WebApi
{
    public interface IWebRequest
    {
        void processRequest();
    }
}
