namespace RennoZa.Common.Common.Utility.Serialization
{
    // Imported by Chat/ChatMessage.cs, Contacts/Contact.cs and Contacts/Group.cs; nothing in it
    // is used. This type only makes the namespace exist.
    internal static class SerializationNamespace
    {
    }
}
