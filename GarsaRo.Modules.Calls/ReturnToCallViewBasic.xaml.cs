using System.ComponentModel.Composition;
using System.Windows.Controls;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Calls
{
    /// <summary>
    /// The banner in RegionInformation. Shared, so one ReturnToCallViewModel keeps its
    /// registrations however often a new call navigates here.
    /// </summary>
    [ViewExport("ReturnToCallViewBasic")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ReturnToCallViewBasic : UserControl
    {
        public ReturnToCallViewBasic()
        {
            this.InitializeComponent();
        }

        [Import]
        public ReturnToCallViewModel ViewModel
        {
            get { return this.DataContext as ReturnToCallViewModel; }
            set { this.DataContext = value; }
        }
    }
}
