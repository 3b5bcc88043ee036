using System;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.ViewModel;

namespace GarsaRo.Modules.Dialpad
{
	/// <summary>
	/// What the dialpad shows beside the keys: the balance text (CBalance.bt) and the plan's
	/// remaining minutes, both written by DialpadViewModel on the UI thread.
	/// </summary>
	[Export]
	public class DialpadModel : NotificationObject
	{
		#region Privates

		private string mCurrentBalance = "";
		private string mCurrentPlanMinutes = "";

		#endregion
		#region Properties

		public string CurrentBalance
		{
			get
			{
				return mCurrentBalance;
			}
			set
			{
				mCurrentBalance = value;
				RaisePropertyChanged(() => CurrentBalance);
			}
		}

		public string CurrentPlanMinutes
		{
			get
			{
				return mCurrentPlanMinutes;
			}
			set
			{
				mCurrentPlanMinutes = value;
				RaisePropertyChanged(() => CurrentPlanMinutes);
			}
		}

		#endregion
	}
}
