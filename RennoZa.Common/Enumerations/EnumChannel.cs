namespace RennoZa.Common.Enumerations
{
    /// <summary>
    /// Communication channel a contact is bound to; by default the user picks it.
    /// </summary>
    public enum EnumChannel
    {
        ecUserSelectable = 0
    }
}
