// A namespace that ChatModule.cs imports and that holds nothing it uses: one internal type so
// that it exists.

namespace GarsaRo.Modules.Chat.Views
{
    internal static class NamespaceDoc { }
}
