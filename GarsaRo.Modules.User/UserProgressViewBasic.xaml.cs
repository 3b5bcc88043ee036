/*
 * Hosts the user-progress view as a shared MEF view whose DataContext is the imported
 * UserProgressViewModel; it has no navigation hooks or event handlers of its own.
 */
using System.ComponentModel.Composition;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace GarsaRo.Modules.User
{
    /// <summary>
    /// Interaction logic for UserProgressViewBasic.xaml
    /// </summary>
    [GarsaRo.Infrastructure.ViewExport("UserProgressViewBasic")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class UserProgressViewBasic : UserControl
    {
        UserProgressViewModel mViewMod;

        public UserProgressViewBasic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// MEF sets this after construction; the value becomes the DataContext and is also kept in
        /// mViewMod.
        /// </summary>
        [Import]
        public UserProgressViewModel ViewModel
        {
            set
            {
                this.DataContext = value;
                mViewMod = value;
            }
        }
    }
}
