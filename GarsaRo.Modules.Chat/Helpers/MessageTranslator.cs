/*
 * Empty MEF export; NonShared policy gives each import its own new instance.
 */
using System.ComponentModel.Composition;

namespace GarsaRo.Modules.Chat.Helpers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MessageTranslator
    {
        public MessageTranslator()
        {
        }
    }
}
