/*
 * Names actions on a shown item: showing, hiding, going back to the previous one, and forcing an
 * update or delete; atShowView is 0.
 */
using RennoZa.Common.Contacts;
using RennoZa.Common.Datatypes.Events;

namespace RennoZa.Common.Enumerations
{
    public enum EnumItemActionType
    {
        atShowView = 0,
        atShowEdit,
        atHideEditAndView,
        atShowPrevious,
        atForceUpdateView,
        atForceUpdateData,
        atForceDelete
    }
}
