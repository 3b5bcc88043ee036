using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Calls
{
    /// <summary>
    /// Shared: one view, and so one CallsDataModel registered with the calls manager, serves every
    /// navigation to it. Its buttons act on the call of their row through PelneDex, and it reports
    /// whether it is on show, which hides the return-to-call banner meanwhile.
    /// </summary>
    [ViewExport("CallsViewBasic")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class CallsViewBasic : UserControl
    {
        private PelneDex mRennoZa;
        private ICurrentViewNotifier mCurrNoti;

        public CallsViewBasic()
        {
            this.InitializeComponent();
            this.IsVisibleChanged += CallsViewBasic_IsVisibleChanged;
        }

        [Import]
        public CallsDataModel ViewModel
        {
            get { return this.DataContext as CallsDataModel; }
            set { this.DataContext = value; }
        }

        [Import]
        public PelneDex RennoZa
        {
            get { return mRennoZa; }
            set { mRennoZa = value; }
        }

        [Import]
        public ICurrentViewNotifier CurrNoti
        {
            get { return mCurrNoti; }
            set { mCurrNoti = value; }
        }

        private void CallsViewBasic_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            mCurrNoti.NotifyViewState("CallsViewBasic", (bool)e.NewValue);
        }

        /// <summary>
        /// The id of the call whose row holds the control.
        /// </summary>
        private static string CallID(object sender)
        {
            return ((sender as FrameworkElement).DataContext as CallDataModel).CallID;
        }

        private void Answer_Click(object sender, RoutedEventArgs e)
        {
            mRennoZa.AnswerCallAudio(CallID(sender));
        }

        private void Hold_Click(object sender, RoutedEventArgs e)
        {
            mRennoZa.CallHold(CallID(sender));
        }

        private void Unhold_Click(object sender, RoutedEventArgs e)
        {
            mRennoZa.CallUnhold(CallID(sender));
        }

        private void End_Click(object sender, RoutedEventArgs e)
        {
            mRennoZa.EndCall(CallID(sender));
        }

        /// <summary>
        /// Mute and unmute set the call's microphone level to 0 and back to the full 100.
        /// </summary>
        private void Mute_Click(object sender, RoutedEventArgs e)
        {
            mRennoZa.SetCallMicLevel(CallID(sender), 0);
        }

        private void Unmute_Click(object sender, RoutedEventArgs e)
        {
            mRennoZa.SetCallMicLevel(CallID(sender), 100);
        }
    }
}
