/*
 * Emoticon list view. MEF shares one instance among all imports, and the imported EmotsViewModel
 * is kept only as the DataContext, which the getter casts back, giving null for any other type.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Chat
{
    [ViewExport("EmotsViewBasic")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class EmotsViewBasic : UserControl
    {
        public EmotsViewBasic()
        {
            this.InitializeComponent();
        }

        [Import]
        public EmotsViewModel ViewModel
        {
            get { return this.DataContext as EmotsViewModel; }
            set { this.DataContext = value; }
        }
    }
}
