using System.ComponentModel.Composition.Hosting;

namespace GarsaRo.Infrastructure
{
    public static class MessageViewAssistant
    {
        /// <summary>
        /// The container the message views take their parts from; set by the recents manager.
        /// </summary>
        public static CompositionContainer CompContainer { get; set; }
    }
}
