// Stands in for the Prism 4 library (Microsoft.Practices.Prism), which no package registry serves.
// The code imports these namespaces but uses no type from them; each holds one empty public
// type so that the namespace exists in the assembly.

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>Placeholder: the code imports this namespace only.</summary>
    public static class NamespaceDoc { }
}

namespace Microsoft.Practices.Prism.Logging
{
    /// <summary>Placeholder: the code imports this namespace only.</summary>
    public static class NamespaceDoc { }
}

namespace Microsoft.Practices.Prism.Mef
{
    /// <summary>Placeholder: the code imports this namespace only.</summary>
    public static class NamespaceDoc { }
}

namespace Microsoft.Practices.Prism.MefExtensions
{
    /// <summary>Placeholder: the code imports this namespace only.</summary>
    public static class NamespaceDoc { }
}

namespace Microsoft.Practices.Prism.MefExtensions.Regions
{
    /// <summary>Placeholder: the code imports this namespace only.</summary>
    public static class NamespaceDoc { }
}
