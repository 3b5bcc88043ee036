using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Dialpad
{
	/// <summary>
	/// Interaction logic for DialpadViewBasic.xaml
	/// </summary>
	[ViewExport("DialpadViewBasic")]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public partial class DialpadViewBasic : UserControl, INavigationAware
	{
		DialpadViewModel mViewMod;

		public DialpadViewBasic()
		{
			InitializeComponent();
			// The main menu clears the region, which removes this view without OnNavigatedFrom, so
			// balance pushes stop when the view leaves the screen.
			this.Unloaded += (s, e) => mViewMod.UnregisterFromBalanceManager();
		}

		/// <summary>
		/// MEF injects the view model through this setter. It becomes the DataContext, so the XAML
		/// bindings resolve against it.
		/// </summary>
		[Import]
		public DialpadViewModel ViewModel
		{
			set
			{
				mViewMod = value;
				mViewMod.PropertyChanged += ViewModel_PropertyChanged;
				this.DataContext = value;
			}
		}

		/// <summary>
		/// The view model keeps the caret: keys are inserted at SelectionStart/SelectionLength. While
		/// the field has the focus the user moves the caret; otherwise the view model does.
		/// </summary>
		private void TextAddress_SelectionChanged(object sender, RoutedEventArgs e)
		{
			if (!TextAddress.IsKeyboardFocused) return;
			mViewMod.SelectionStart = TextAddress.SelectionStart;
			mViewMod.SelectionLength = TextAddress.SelectionLength;
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (TextAddress.IsKeyboardFocused) return;
			if ((e.PropertyName == "SelectionStart") || (e.PropertyName == "SelectionLength"))
				TextAddress.Select(mViewMod.SelectionStart, mViewMod.SelectionLength);
		}

		private void ButtonPlus_Click(object sender, RoutedEventArgs e)
		{
			mViewMod.ClickPlusCommand();
		}

		#region INavigationAware Members

		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			return true;
		}

		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
		}

		/// <summary>
		/// Runs before the view model's OnNavigatedTo: the plans it requests go only to registered
		/// clients. Shown while a call is up, the keys are sent to the call as touch tones.
		/// </summary>
		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			mViewMod.RegisterToBalanceManager();
			mViewMod.IsCallView = (mViewMod.CallsMan.getCallsIDs().Count > 0);
		}

		#endregion
	}
}
