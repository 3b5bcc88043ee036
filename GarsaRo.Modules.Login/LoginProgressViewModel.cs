/*
 * Shared view model for the login progress overlay: it holds the visibility flags and texts the
 * overlay binds to, and can close itself after a delay. Setting Timeout to a positive number of
 * milliseconds starts a background thread that waits in 100 ms steps and then, on the main
 * window's dispatcher, calls the ProgressViewHide action supplied from outside. The close command
 * zeroes Timeout, which ends any waiting thread early, and calls the hide action directly. WindMod
 * must be imported and ProgressViewHide assigned before a timed close finishes.
 */
using System;
using System.Threading;
using System.ComponentModel.Composition;

using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;

using System.Windows.Input;

using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Login
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginProgressViewModel : NotificationObject
    {
        private bool mProgressVisible;
        private WindowsModel mWindMod;
        private bool mTitleMainVisible;
        private bool mTitleErrorVisible;
        private bool mTitleSuccessVisible;
        private bool mResultLineVisible;
        private bool mContactSupportVisible;
        private bool mActionButtonVisible;

        private int mTimeout;
        /// <summary>
        /// Supplied by whoever shows the overlay; this class only invokes it.
        /// </summary>
        private Action mProgressViewHide; // external function


        /// <summary>
        /// Text properties start as empty strings rather than null, so bindings show nothing until
        /// they are set.
        /// </summary>
        private string mTitleMainContent = "";
        private string mResultLineContent = "";
        private string mActionButtonContent = "";

        public bool ProgressVisible
        {
            get { return mProgressVisible; }
            set
            {
                mProgressVisible = value;
                this.RaisePropertyChanged(() => this.ProgressVisible);
            }
        }

        [Import]
        public WindowsModel WindMod
        {
            get { return mWindMod; }
            set { mWindMod = value; }
        }

        public bool TitleMainVisible
        {
            get { return mTitleMainVisible; }
            set 
            { 
                mTitleMainVisible = value;
                this.RaisePropertyChanged(() => this.TitleMainVisible);
            }
        }

        public string TitleMainContent
        {
            get { return mTitleMainContent; }
            set 
            {
                mTitleMainContent = value;
                this.RaisePropertyChanged(() => this.TitleMainContent);
            }
        }

        public bool TitleErrorVisible
        {
            get { return mTitleErrorVisible; }
            set 
            {
                mTitleErrorVisible = value;
                this.RaisePropertyChanged(() => this.TitleErrorVisible);
            }
        }

        public bool TitleSuccessVisible
        {
            get { return mTitleSuccessVisible; }
            set 
            {
                mTitleSuccessVisible = value;
                this.RaisePropertyChanged(() => this.TitleSuccessVisible);
            }
        }

        public string ResultLineContent
        {
            get { return mResultLineContent; }
            set 
            {
                mResultLineContent = value;
                this.RaisePropertyChanged(() => this.ResultLineContent);
            }
        }

        public bool ResultLineVisible
        {
            get { return mResultLineVisible; }
            set 
            {
                mResultLineVisible = value;
                this.RaisePropertyChanged(() => this.ResultLineVisible);
            }
        }

        public bool ContactSupportVisible
        {
            get { return mContactSupportVisible; }
            set 
            {
                mContactSupportVisible = value;
                this.RaisePropertyChanged(() => this.ContactSupportVisible);
            }
        }

        public string ActionButtonContent
        {
            get { return mActionButtonContent; }
            set 
            {
                mActionButtonContent = value;
                this.RaisePropertyChanged(() => this.ActionButtonContent);
            }
        }

        public bool ActionButtonVisible
        {
            get { return mActionButtonVisible; }
            set 
            {
                mActionButtonVisible = value;
                this.RaisePropertyChanged(() => this.ActionButtonVisible);
            }
        }

        public int Timeout
        {
            get { return mTimeout;  }
            set
            {
                mTimeout = value;
                // Zero or a negative value starts no thread; each positive assignment starts its
                // own thread, so several may run at once.
                if (value > 0)
                {
                    Thread tt = new Thread(() => StartCloseThread(mTimeout));
                    tt.Start();
                }
            }
        }

        private void StartCloseThread(int tim)
        {
            // Whole 100 ms steps only: 2500 gives 25 sleeps, 250 gives 2 with the remainder
            // dropped, and anything under 100 gives none and hides at once.
            int loops = tim / 100;
            // Reading Timeout on every step lets a later assignment of zero cut the wait short.
            for (int nn = 0; nn < loops && Timeout > 0; nn++)
            {
                Thread.Sleep(100);
            }

            // The hide action touches UI, so it is marshalled to the main window's thread; it runs
            // whether the wait ran out or was cut short, so after the close command it runs a
            // second time.
            mWindMod.MainWindow.Dispatcher.Invoke(new Action(delegate()
            {
                ProgressViewHide();
            }));
        }

        // External function
        public Action ProgressViewHide
        {
            get { return mProgressViewHide; }
            set { mProgressViewHide = value; }
        }

        /* Commands */
        public ICommand CloseViewCommand { get; private set; }
        private void CloseViewExecute(object obj)
        {
            // Zeroing first stops any pending timer thread from waiting longer.
            Timeout = 0;
            if (ProgressViewHide != null) ProgressViewHide();
        }


        /* Constructor and descructor */
        [ImportingConstructor]
        public LoginProgressViewModel()
        {
            CloseViewCommand = new DelegateCommand<object>(CloseViewExecute);
        }

    }
}
