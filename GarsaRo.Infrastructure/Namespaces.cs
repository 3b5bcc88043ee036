// Namespaces that files import and that hold nothing they use: each gets one internal type so
// that it exists.

namespace GarsaRo.Infrastructure.Models
{
    /// <summary>
    /// Each NamespaceDoc is a separate type, since its full name includes its namespace, so the
    /// twelve declarations never clash.
    /// </summary>
    internal static class NamespaceDoc { }
}

namespace GarsaRo.Infrastructure.Helper
{
    internal static class NamespaceDoc { }
}

namespace GarsaRo.Infrastructure.Commands
{
    internal static class NamespaceDoc { }
}

namespace GarsaRo.Infrastructure.VoiceEngine
{
    internal static class NamespaceDoc { }
}

namespace GarsaRo.Infrastructure.Components
{
    internal static class NamespaceDoc { }
}

namespace RennoZa.Common.Configuration
{
    /// <summary>
    /// Being internal, this type and the next ones under RennoZa.Common are not visible outside
    /// this assembly, so they add no public member to those namespaces.
    /// </summary>
    internal static class NamespaceDoc { }
}

namespace RennoZa.Common.Presence
{
    internal static class NamespaceDoc { }
}

namespace RennoZa.Common.Exceptions
{
    internal static class NamespaceDoc { }
}

namespace RennoZa.Common.Calls
{
    internal static class NamespaceDoc { }
}

namespace RennoZa.Common.Lines
{
    internal static class NamespaceDoc { }
}

namespace RennoZa.Common.Devices
{
    internal static class NamespaceDoc { }
}

namespace RennoZa.Common.Codecs
{
    internal static class NamespaceDoc { }
}
