/*
 * Defines two int-backed enums whose alias members share values, so each value has several names.
 * A menu value from 0 to 2 can be cast straight to the matching contact list category.
 */
using System.ComponentModel.Composition;

namespace GarsaRo.Infrastructure
{
    public enum EContactListCategory
    {
        /// <summary>
        /// Aliases are the same value, so ToString on 0 may return any of All, ALL or ALL_CONTACTS.
        /// </summary>
        All = 0,
        ALL = All,
        ALL_CONTACTS = All,
        App = 1,
        ClientContacts = App,
        APP_CONTACTS = App,
        Fav = 2,
        Favorites = Fav,
        FAV_CONTACTS = Fav,
    }

    /// <summary>
    /// The first three values equal those of EContactListCategory.
    /// </summary>
    public enum EMainMenuSelection
    {
        mmsContactsAll = 0,
        ContactsAll = mmsContactsAll,
        mmsContactsApp = 1,
        ContactsApp = mmsContactsApp,
        mmsContactsFav = 2,
        ContactsFav = mmsContactsFav,
        /// <summary>
        /// Values from here on have no matching contact list category.
        /// </summary>
        mmsRecents = 3, // History List
        Recents = mmsRecents,
        mmsDialpad = 4,
        Dialpad = mmsDialpad,
        mmsMyprofile = 5,
        Myprofile = mmsMyprofile,
        mmsSettings = 6,
        Settings = mmsSettings,
        mmsHelp = 7,
        Help = mmsHelp,
    }
}
