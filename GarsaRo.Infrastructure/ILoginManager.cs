/*
 * Declares a login manager that shows a progress view set up by flags, texts and a timeout, hides
 * it again and logs out.
 */
namespace GarsaRo.Infrastructure
{
    public interface ILoginManager
    {
        void ShowProgressView(bool progressVis, bool errorVis, bool successVis, string titleContent, bool supportVis, string lineContent, string actionContent, int timeout);
        void HideProgressView();
        void LogOut();
    }
}
