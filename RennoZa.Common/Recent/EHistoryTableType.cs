namespace RennoZa.Common.Recent
{
    /// <summary>
    /// This is a separate type from RennoZa.Common.History.EHistoryTableType, even though names
    /// and values match.
    /// </summary>
    public enum EHistoryTableType
    {
        httCurrentHistory = 0,
        httCurrentVoicemail,
        httCurrentRecordings,
        httDifferentRemoteTableForCalls,
        httDifferentRemoteTableForVoicemails,
        httOneItemTable,

        curr = httCurrentHistory
    }
}
