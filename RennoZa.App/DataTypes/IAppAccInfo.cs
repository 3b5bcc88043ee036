namespace RennoZa.App.DataTypes
{
    /// <summary>
    /// Read-only view of one account's registration state, as handed to the status listeners.
    /// </summary>
    public interface IAppAccInfo
    {
        int Id { get; }
        bool IsDefault { get; }
        string AccUri { get; }
        bool HasRegistration { get; }
        int Expires { get; }
        pjsip_status_code Status { get; }
        int RegLastErr { get; }
        string StatusText { get; }
        bool OnlineStatus { get; }
        string OnlineStatusText { get; }
        bool LoginChanged { get; }
        string Name { get; }
        string Domain { get; }
        string LongName { get; }
        string DispName { get; }
    }
}
