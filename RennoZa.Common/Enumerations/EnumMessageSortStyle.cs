/*
 * Lists message sort keys, with the same names and values as EnumHistorySortStyle but as a
 * separate type.
 */
namespace RennoZa.Common.Enumerations
{
    public enum EnumMessageSortStyle
    {
        ehssID = 0,
        ehssDateAdded,
        ehssDateEdited,
        ehssName,
        ehssContactDisplayName
    }
}
