namespace RennoZa.Common.Common.Interfaces
{
    /// <summary>
    /// Marks items that carry a contact (chat messages, history items).
    /// </summary>
    public interface IContactAware
    {
    }
}
