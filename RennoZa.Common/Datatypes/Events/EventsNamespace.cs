namespace RennoZa.Common.Datatypes.Events
{
    // Imported by Delegates/enumDialpadButton.cs and Enumerations/EnumItemActionType.cs; nothing
    // in it is used. This type only makes the namespace exist.
    internal static class EventsNamespace
    {
    }
}
