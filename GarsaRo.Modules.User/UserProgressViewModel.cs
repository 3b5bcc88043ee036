/*
 * Holds the display state of a progress panel: visibility flags and texts for a title, error and
 * success markers, a result line, a support hint and an action button. All of them raise change
 * notification for binding. Closing goes through ProgressViewHide, an action the owner assigns. It
 * is called either by CloseViewCommand or, after a positive Timeout in milliseconds, from a
 * background thread via the main window's dispatcher.
 */
using System;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using System.Windows;
using GarsaRo.Infrastructure;
using System.Windows.Input;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Prism.Regions;
using System.Threading;
using System.Windows.Input;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.User
{	
	[Export]
	[PartCreationPolicy( CreationPolicy.Shared )]
	public class UserProgressViewModel : NotificationObject
	{		
		
		private bool mProgressVisible;
		public bool ProgressVisible{
			get{ return mProgressVisible;}
			set{
				mProgressVisible = value;
				RaisePropertyChanged( () => this.ProgressVisible);
			}
		}
	
		
		private WindowsModel mWindMod;
		[Import]
		public WindowsModel WindMod {
			get { return mWindMod; }
			set {
				mWindMod = value;
			}
		}
		
		private bool mTitleMainVisible;
		public bool TitleMainVisible{
			get{ return mTitleMainVisible;}
			set{
				mTitleMainVisible = value;
				RaisePropertyChanged( () => this.TitleMainVisible);
			}
		}
		
		private string mTitleMainContent = "";
		public string TitleMainContent{
			get{ return mTitleMainContent;}
			set{
				mTitleMainContent = value;
				RaisePropertyChanged( () => this.TitleMainContent);
			}
		}
		private bool mTitleErrorVisible;
		public bool TitleErrorVisible{
			get{ return mTitleErrorVisible;}
			set{
				mTitleErrorVisible = value;
				RaisePropertyChanged( () => this.TitleErrorVisible);
			}
		}
		
		private bool mTitleSuccessVisible;
		public bool TitleSuccessVisible{
			get{ return mTitleSuccessVisible;}
			set{
				mTitleSuccessVisible = value;
				RaisePropertyChanged( () => this.TitleSuccessVisible);
			}
		}
		
	
		private string mResultLineContent = "";
		public string ResultLineContent{
			get{ return mResultLineContent;}
			set{
				mResultLineContent = value;
				RaisePropertyChanged( () => this.ResultLineContent);
			}
		}
		private bool mResultLineVisible;
		public bool ResultLineVisible{
			get{ return mResultLineVisible;}
			set{
				mResultLineVisible = value;
				RaisePropertyChanged( () => this.ResultLineVisible);
			}
		}
		
		
		private bool mContactSupportVisible;
		public bool ContactSupportVisible{
			get{ return mContactSupportVisible;}
			set{
				mContactSupportVisible = value;
				RaisePropertyChanged( () => this.ContactSupportVisible);
			}
		}
		
		private string mActionButtonContent = "";
		public string ActionButtonContent{
			get{ return mActionButtonContent;}
			set{
				mActionButtonContent = value;
				RaisePropertyChanged( () => this.ActionButtonContent);
			}
		}
		private bool mActionButtonVisible;
		public bool ActionButtonVisible{
			get{ return mActionButtonVisible;}
			set{
				mActionButtonVisible = value;
				RaisePropertyChanged( () => this.ActionButtonVisible);
			}
		}
		
		/// <summary>
		/// Each positive assignment starts a new close thread. Zero or less starts none and makes
		/// running threads stop waiting early. A new positive value does not stop an earlier
		/// thread, which still hides the view when its own wait ends.
		/// </summary>
		private int mTimeout;
		public int Timeout{
			get{ return mTimeout;}
			set{
				mTimeout = value;
				if (value > 0){
					Thread thr = new Thread (()=>StartCloseThread (mTimeout));
					thr.Start ();
				}
			}
		}
		
		/// <summary>
		/// Waits in 100 ms steps: 2550 gives 25 steps, about 2.5 s, and any value under 100 gives
		/// none, so the view hides at once. The hide action still runs after an early exit caused
		/// by Timeout dropping to zero. ProgressViewHide must be set by then, because it is called
		/// here without a null check.
		/// </summary>
		private void StartCloseThread(int tim){
			int cou = tim/100;
			for (int i=0;i <cou && Timeout > 0;i++){
				Thread.Sleep (100);
			}
			mWindMod.MainWindow.Dispatcher.Invoke ((Action)(()=>{
				ProgressViewHide();
			}));
		}
		
		private Action mProgressViewHide;
		public Action ProgressViewHide{
			get{ return mProgressViewHide; }
			set { 
				mProgressViewHide = value; 
			}
		}
		
		public ICommand CloseViewCommand { get; private set; }
		/// <summary>
		/// Zeroing Timeout first lets a pending close thread cut its wait short.
		/// </summary>
		private void CloseViewExecute(object obj){
			Timeout = 0;
			if (ProgressViewHide != null){
				ProgressViewHide();
			}
		}
		
		/// <summary>
		/// Only builds the command; WindMod and ProgressViewHide are set afterwards, by MEF and by
		/// the owner.
		/// </summary>
		[ImportingConstructor]
		public UserProgressViewModel()
		{
			CloseViewCommand = new DelegateCommand<object> (CloseViewExecute);
		}
	}
}
