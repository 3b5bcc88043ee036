/*
 * Lists the keys groups can be sorted by, with name first as 0.
 */
namespace RennoZa.Common.Enumerations
{
    public enum EnumGroupSortStyle
    {
        egssName = 0,
        egssDateAdded = 1,
        egssID= 2
    }
}
