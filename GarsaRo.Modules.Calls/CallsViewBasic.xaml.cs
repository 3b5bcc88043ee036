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
    public partial class CallsViewBasic : UserControl, PelneDexModelClient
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
            set { this.DataContext = value; value.PnlVideo = pnlVideo; }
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

        private void AnswerVideo_Click(object sender, RoutedEventArgs e)
        {
            mRennoZa.AnswerCallVideo(CallID(sender));
        }

        private void VideoStart_Click(object sender, RoutedEventArgs e)
        {
            mRennoZa.CallVideoStart(CallID(sender));
        }

        private void VideoStop_Click(object sender, RoutedEventArgs e)
        {
            mRennoZa.CallVideoStop(CallID(sender));
        }

        /// <summary>
        /// The slider sets the call's volume level, from 0 to 100 like the microphone level above.
        /// </summary>
        private void Vol_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            mRennoZa.SetCallVolLevel(CallID(sender), (int)e.NewValue);
        }

        /// <summary>
        /// The recording's file path, which the callback gets, is not shown in this view.
        /// </summary>
        private void RecordAudio_Click(object sender, RoutedEventArgs e)
        {
            mRennoZa.StartCallAudioRecording(this, CallID(sender), path => { });
        }

        private void RecordVideo_Click(object sender, RoutedEventArgs e)
        {
            mRennoZa.StartCallVideoRecording(this, CallID(sender), path => { });
        }

        private void RecordStop_Click(object sender, RoutedEventArgs e)
        {
            mRennoZa.StopCallRecording(CallID(sender));
        }

        /// <summary>
        /// The panel is built in InitializeComponent, so SizeChanged can fire before MEF sets the
        /// model (as in the Recents record views).
        /// </summary>
        private void pnlVideo_SizeChanged(object sender, System.EventArgs e)
        {
            if (ViewModel == null)
                return;
            ViewModel.ResizeVideo();
        }
    }
}
