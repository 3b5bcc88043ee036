namespace GarsaRo.Modules.MainMenu.Interfaces
{
    /// <summary>
    /// The contract the main menu's view model is exported under.
    /// </summary>
    public interface IMainMenuViewModel
    {
    }
}
