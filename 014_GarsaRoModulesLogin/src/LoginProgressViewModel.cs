/*
 * Holds the display state of a shared progress and result panel: visibility flags for the progress
 * indicator, titles, result line, support contact and action button, plus their texts, each
 * notifying bindings on change. Setting Timeout to a positive number of milliseconds starts a
 * background thread. That thread waits in 100 ms steps and then calls the ProgressViewHide
 * callback on the main window's dispatcher. CloseViewCommand cancels the wait by zeroing Timeout
 * and hides at once. ProgressViewHide and WindMod must be set before a timed wait ends.
 */
using System;

using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Input;
using Microsoft.Practices.Prism.Regions;

using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;


using Microsoft.Practices.Prism.Commands;

namespace GarsaRo.Modules.Login
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginProgressViewModel : NotificationObject
    {
        
        bool mProgressVisible;

        public bool ProgressVisible
        {
            get
            {
                return mProgressVisible;
            }
            set
            {
                mProgressVisible = value;
                RaisePropertyChanged(() => this.ProgressVisible);

            }
        }

        WindowsModel mWindMod;

        [Import]
        public WindowsModel WindMod
        {
            get
            {
                return mWindMod;
            }
            set
            {
                mWindMod = value;

            }
        }

        bool mTitleMainVisible;

        public bool TitleMainVisible
        {
            get
            {
                return mTitleMainVisible;
            }
            set
            {
                mTitleMainVisible = value;
                RaisePropertyChanged(() => this.TitleMainVisible);
            }
        }

        string mTitleMainContent = "";

        public string TitleMainContent
        {
            get
            {
                return mTitleMainContent;
            }
            set
            {
                mTitleMainContent = value;
                RaisePropertyChanged(() => this.TitleMainContent);
            }
        }

        bool mTitleErrorVisible;

        public bool TitleErrorVisible
        {
            get
            {
                return mTitleErrorVisible;
            }
            set
            {
                mTitleErrorVisible = value;
                RaisePropertyChanged(() => this.TitleErrorVisible);
            }
        }

        bool mTitleSuccessVisible;

        public bool TitleSuccessVisible
        {
            get
            {
                return mTitleSuccessVisible;
            }
            set
            {
                mTitleSuccessVisible = value;
                RaisePropertyChanged(() => this.TitleSuccessVisible);
            }
        }

        string mResultLineContent = "";

        public string ResultLineContent
        {
            get
            {
                return mResultLineContent;
            }
            set
            {
                mResultLineContent = value;
                RaisePropertyChanged(() => this.ResultLineContent);
            }
        }

        bool mResultLineVisible;

        public bool ResultLineVisible
        {
            get
            {
                return mResultLineVisible;
            }
            set
            {
                mResultLineVisible = value;
                RaisePropertyChanged(() => this.ResultLineVisible);
            }
        }

        bool mContactSupportVisible;

        public bool ContactSupportVisible
        {
            get
            {
                return mContactSupportVisible;
            }
            set
            {
                mContactSupportVisible = value;
                RaisePropertyChanged(() => this.ContactSupportVisible);
            }
        }

        string mActionButtonContent = "";

        public string ActionButtonContent
        {
            get
            {
                return mActionButtonContent;
            }
            set
            {
                mActionButtonContent = value;
                RaisePropertyChanged(() => this.ActionButtonContent);
            }
        }

        bool mActionButtonVisible;

        public bool ActionButtonVisible
        {
            get
            {
                return mActionButtonVisible;
            }
            set
            {
                mActionButtonVisible = value;
                RaisePropertyChanged(() => this.ActionButtonVisible);
            }
        }

        /// <summary>
        /// Milliseconds. Zero or less means no automatic hide, and setting it to zero also makes a
        /// running wait loop stop at its next check.
        /// </summary>
        int mTimeout;

        public int Timeout
        {
            get
            {
                return mTimeout;
            }
            set
            {
                mTimeout = value;

                // Each positive assignment starts another thread. An earlier thread that is still
                // waiting keeps running and also hides the panel when it finishes.
                if (value > 0)
                {

                    System.Threading.Thread oThread = new System.Threading.Thread(
                        new System.Threading.ThreadStart(() => StartCloseThread(mTimeout)));

                    oThread.Start();

                }
                
            }
        }

        private void StartCloseThread(int tim)
        {

            // Integer division: 2500 ms gives 25 sleeps of 100 ms, about 2.5 s, and any value
            // under 100 gives zero iterations, so the panel hides at once.
            int timeOutTimes = tim / 100;

            
            for (int i = 0; i < timeOutTimes; i++)
            {

                // Timeout is polled every 100 ms. Breaking out still falls through to the hide
                // call below, so a cancelled wait calls ProgressViewHide as well.
                if (Timeout <= 0)
                {
                    break;
                }

                System.Threading.Thread.Sleep(100);
            }


            // The callback runs on the UI thread through the main window's dispatcher, and Invoke
            // blocks this worker until it returns. There is no null check here, so
            // ProgressViewHide must be set by the time the wait ends.
            mWindMod.MainWindow.Dispatcher.Invoke(
                      new Action(
                          delegate {

                              mProgressViewHide();
                          }));

        }

        Action mProgressViewHide;

        public Action ProgressViewHide
        {
            get
            {

                return mProgressViewHide;

            }
            set
            {

                mProgressViewHide = value;
                
            }
        }

        public ICommand CloseViewCommand { get; private set; }

        [ImportingConstructor]
        public LoginProgressViewModel()
        {
            CloseViewCommand = new DelegateCommand<object>(CloseViewExecute);
        }

        void CloseViewExecute(object obj)
        {

            // Zeroing Timeout first stops any running wait loop at its next check; that thread
            // then calls ProgressViewHide once more.
            Timeout = 0;

            // Hides at once instead of waiting. With no callback set, only the timer is stopped.
            if (ProgressViewHide != null)
            {
                ProgressViewHide();
            }

        }


    }
}
