/*
 * Drives a return-to-call frame. FrameVisible is true only while calls are known and the calls
 * view is not the one shown. The model learns both facts from managers it registers with on
 * import: the current view notifier reports the view state, and the calls manager reports call ids
 * as calls are added, updated and removed. Clicking the frame sends the current view region back
 * to the calls view.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Calls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ReturnToCallViewModel : NotificationObject, ICurrentViewNotifierClient, ICallsClient
    {
        private System.ComponentModel.Composition.Hosting.CompositionContainer mCompCont;
        [Import]
        public System.ComponentModel.Composition.Hosting.CompositionContainer CompCont { get { return mCompCont; } set { mCompCont = value; } }

        private WindowsModel mWindModel;
        [Import]
        public WindowsModel WindModel { get { return mWindModel; } set { mWindModel = value; } }

        private IRegionManager mRegMan;
        [Import]
        public IRegionManager RegMan { get { return mRegMan; } set { mRegMan = value; } }

        private ICurrentViewNotifier _CurrNoti;
        [Import]
        public ICurrentViewNotifier CurrNoti
        {
            get { return _CurrNoti; }
            set
            {
                _CurrNoti = value;
                // Registration happens in the setter, so notifications can arrive as soon as this
                // import is satisfied.
                _CurrNoti.RegisterCurrentViewNotifierClient(this);
            }
        }
        private ICallsManager _CallsMan;
        [Import]
        public ICallsManager CallsMan
        {
            get { return _CallsMan; }
            set
            {
                _CallsMan = value;
                _CallsMan.registerClient(this);
            }
        }
        /// <summary>
        /// The command is created here, before MEF runs any of the import setters above.
        /// </summary>
        [ImportingConstructor]
        public ReturnToCallViewModel()
        {
            ClickWholeCommand = new DelegateCommand<object>(this.ClickWholeExecute);
        }

        private bool _CallViewVisible = false;
        /// <summary>
        /// Ids of calls seen and not yet removed; only its count, together with _CallViewVisible,
        /// decides FrameVisible.
        /// </summary>
        private List<string> calls = new List<string>();

        public ICommand ClickWholeCommand { get; private set; }
        private void ClickWholeExecute(object obj)
        {
            mRegMan.RequestNavigate("RegionCurrentView", new Uri("CallsViewBasic", UriKind.Relative));
            System.Console.WriteLine("ClickWholeExecute");
        }

        private bool _FrameVisible;
        public bool FrameVisible
        {
            get { return _FrameVisible; }
            set
            {
                _FrameVisible = value;
                RaisePropertyChanged(() => FrameVisible);
            }
        }
        //////// Interface
        public void onCurrentViewStateNotify(string view, bool state)
        {
            // The view name is not checked; the state of every notification is taken as the
            // visibility of the calls view.
            _CallViewVisible = state;
            CheckVisibility();
        }
        private void CheckVisibility()
        {
            // One known call with the calls view hidden gives true; the same call with the view
            // shown, or no calls at all, gives false.
            FrameVisible = (!_CallViewVisible && calls.Count > 0);
        }
        /// <summary>
        /// An update for an unseen id adds it, so a call first reported through an update also
        /// shows the frame.
        /// </summary>
        public void onCallUpdate(object cnt)
        {
            if (!(cnt is RennoZa.App.DataTypes.AppCallInfo))
                return;
            if (!calls.Contains((cnt as RennoZa.App.DataTypes.AppCallInfo).call_id))
            {
                calls.Add((cnt as RennoZa.App.DataTypes.AppCallInfo).call_id);
            }
            CheckVisibility();
        }
        public void onCallAdded(object cnt)
        {
            if (!(cnt is RennoZa.App.DataTypes.AppCallInfo))
                return;
            if (!calls.Contains((cnt as RennoZa.App.DataTypes.AppCallInfo).call_id))
            {
                calls.Add((cnt as RennoZa.App.DataTypes.AppCallInfo).call_id);
            }
            CheckVisibility();
        }
        public void onCallRemoved(object cnt)
        {
            if (!(cnt is RennoZa.App.DataTypes.AppCallInfo))
                return;
            if (calls.Contains((cnt as RennoZa.App.DataTypes.AppCallInfo).call_id))
            {
                calls.Remove((cnt as RennoZa.App.DataTypes.AppCallInfo).call_id);
            }
            CheckVisibility();
        }
        /// <summary>
        /// Always false, so this model never claims a call.
        /// </summary>
        public bool ownsCall(string callID)
        {
            return false;
        }
        /// <summary>
        /// Video events do not affect the frame, so both handlers do nothing.
        /// </summary>
        public void onVideoAdded(object newVid)
        {
        }
        public void onVideoRemoved(object oldVid)
        {
        }

    }
}
