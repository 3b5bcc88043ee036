using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GarsaRo.Infrastructure;
using Microsoft.Practices.Prism;

namespace GarsaRo.Modules.Recents
{
    /// <summary>
    /// Interaction logic for RecentListViewBasic.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class RecentListViewBasic : UserControl    
    {
        private RecentListViewModel mViewModel;
        private WindowsModel mWindModel;
        public RecentListViewBasic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A new view is created for each request because the part is NonShared. Bindings such as
        /// RecentData resolve against the DataContext set here.
        /// </summary>
        [Import]
        public RecentListViewModel ViewModel
        {
            set { DataContext = value; }
        }
    }
}
