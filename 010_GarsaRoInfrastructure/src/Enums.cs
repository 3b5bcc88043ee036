using System.ComponentModel.Composition;

namespace GarsaRo.Infrastructure
{
    public enum EContactListCategory
    {
        All = 0,
        App = 1,
        Fav = 2,
    }

    /// <summary>
    /// The first three values equal those of EContactListCategory.
    /// </summary>
    public enum EMainMenuSelection
    {
        mmsContactsAll = 0,
        mmsContactsApp = 1,
        mmsContactsFav = 2,
        mmsRecents = 3, // History List
        mmsDialpad = 4,
        mmsMyprofile = 5,
        mmsSettings = 6,
        mmsHelp = 7,
    }
}
