// Stands in for the Prism 4 library (Microsoft.Practices.Prism), which no package registry serves.

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module; the start code calls Initialize() on every exported IModule.</summary>
    public interface IModule
    {
        void Initialize();
    }
}
