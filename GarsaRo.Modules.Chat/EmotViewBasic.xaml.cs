/*
 * Code-behind that only loads the XAML for a single emoticon view.
 */
using System.Windows.Controls;

namespace GarsaRo.Modules.Chat
{
    public partial class EmotViewBasic : UserControl
    {
        public EmotViewBasic()
        {
            this.InitializeComponent();
        }
    }
}
