namespace GarsaRo.Modules.Contacts
{
    /// <summary>
    /// The kinds of work ContactsListOperator queues for its worker thread.
    /// </summary>
    internal enum ContactsActionEnum
    {
        UpdateContact,
        DeleteContact,
        UpdateStatus
    }
}
