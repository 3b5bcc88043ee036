/*
 * Lists contact sort keys; each ecssRank value is its plain counterpart plus 5, e.g.
 * ecssRankLastName 7 = ecssLastName 2 + 5.
 */
namespace RennoZa.Common.Enumerations
{
    public enum EnumContactSortStyle
    {
        ecssDisplayName = 0,
        ecssFirstName = 1,
        ecssLastName = 2,
        ecssDateAdded = 3,
        ecssID = 4,

        ecssRankDisplayName = 5,
        ecssRankFirstName = 6,
        ecssRankLastName = 7,
        ecssRankDateAdded = 8,
        ecssRankID = 9

    }

}
