// Namespaces that the files here import and that hold nothing they use: each gets one internal
// type so that it exists.

namespace RennoZa.Common.Call
{
    internal static class NamespaceDoc { }
}

namespace RennoZa.Common.Helpers
{
    internal static class NamespaceDoc { }
}

namespace RennoZa.Common.Traces
{
    internal static class NamespaceDoc { }
}

namespace RennoZa.Common.SIPClient
{
    internal static class NamespaceDoc { }
}
