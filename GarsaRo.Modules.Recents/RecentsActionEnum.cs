/*
 * Names the kinds of update for recents, contact data and status.
 */
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Recents
{
    enum RecentsActionEnum
    {
        UpdateRecent,
        UpdateNewRecentCount,
        DeleteRecent,
        UpdateContact,
        DeleteContact,
        UpdateStatus
    }
}
