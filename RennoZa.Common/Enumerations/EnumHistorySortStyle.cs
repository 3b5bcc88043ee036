/*
 * Lists history sort keys, numbered 0 to 4 starting from ehssID.
 */
namespace RennoZa.Common.Enumerations
{
    public enum EnumHistorySortStyle
    {
        ehssID = 0,
        ehssDateAdded,
        ehssDateEdited,
        ehssName,
        ehssContactDisplayName
    }
}
