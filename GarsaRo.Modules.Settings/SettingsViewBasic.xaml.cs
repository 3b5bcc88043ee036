/*
 * Shows a settings screen whose sections are collapsible panels, opened and closed by animating
 * their heights from toggle buttons. MEF supplies the shared view model through the ViewModel
 * setter, which also makes it the DataContext that the XAML bindings use. Prism navigation drives
 * the device lists: arriving calls GetDevsThreaded, and leaving or unloading calls
 * ClearDevsThreaded, so each showing starts from empty lists.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GarsaRo.Infrastructure;


using Microsoft.Practices.Prism.MefExtensions;


namespace GarsaRo.Modules.Settings
{
    [ViewExport("SettingsViewBasic")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class SettingsViewBasic : System.Windows.Controls.UserControl, INavigationAware
    {
        SettingsViewModel mViewModel;


        public SettingsViewBasic()
        {
            this.InitializeComponent();
            // Every panel starts at an explicit collapsed height, since the animations have no
            // From value and start from whatever Height the panel has.
            PnlAudio.Height = 24.0;
            PnlVideo.Height = 24.0;
            PnlVoicemail.Height = 24.0;
            // PnlButtons starts at zero height, and no handler here animates it.
            PnlButtons.Height = 0.0;
            PnlDelete.Height = 24.0;
            PnlAutologin.Height = 24.0;
            // The main menu clears the region, which removes this view without OnNavigatedFrom;
            // the lists are emptied then too, or the next show would list every device twice.
            this.Unloaded += (s, e) => { if (mViewModel != null) mViewModel.ClearDevsThreaded(); };
          }

        [Import]
        public SettingsViewModel ViewModel
        {
            // The setter is the only way the view model arrives, so the field and the bindings
            // share the same instance.
            set
            {
                mViewModel = value;
                this.DataContext = value;
            }
        }
      

        private void AnimateItem(string objName, double endHeight)
        {
            // The field is refreshed from DataContext, so if DataContext is replaced by something
            // that is not a SettingsViewModel, the field becomes null and the navigation calls do
            // nothing.
            mViewModel = this.DataContext as SettingsViewModel;
            DoubleAnimation doubleAnimation = new DoubleAnimation();
           
            doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(.5));
            doubleAnimation.AccelerationRatio = .4;
            doubleAnimation.AutoReverse = false;
            doubleAnimation.To = endHeight;

            Storyboard story = new Storyboard();
            story.Children.Add(doubleAnimation);
            // The target is found by name in this control's name scope, through Begin(this), so
            // objName must match an x:Name in the XAML.
            Storyboard.SetTargetName(doubleAnimation, objName);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(Grid.HeightProperty));
            story.Begin(this);
            
        }

        /// <summary>
        /// Opening a section also shrinks PnlDelete back to 24, so the delete area closes whenever
        /// another section opens; the Delete handlers do not close the other sections.
        /// </summary>
        private void ToggleButtonVideo_Checked(object sender, RoutedEventArgs e)
        {
            AnimateItem("PnlVideo", 55);
            AnimateItem("PnlDelete", 24);
        }

        private void ToggleButtonVideo_Unchecked(object sender, RoutedEventArgs e)
        {
            AnimateItem("PnlVideo", 24);
        }

        private void ToggleButtonAudio_Checked(object sender, RoutedEventArgs e)
        {
            // For example, checking Audio grows PnlAudio from 24 to 165 over half a second while
            // PnlDelete returns to 24.
            AnimateItem("PnlAudio", 165);
            AnimateItem("PnlDelete", 24);
        }

        private void ToggleButtonAudio_Unchecked(object sender, RoutedEventArgs e)
        {
            AnimateItem("PnlAudio", 24);
        }

        private void ToggleButtonAutologin_Checked(object sender, RoutedEventArgs e)
        {
            AnimateItem("PnlAutologin", 52);
            AnimateItem("PnlDelete", 24);
        }

        private void ToggleButtonAutologin_Unchecked(object sender, RoutedEventArgs e)
        {
            AnimateItem("PnlAutologin", 24);

        }

        private void ToggleButtonVoicemail_Checked(object sender, RoutedEventArgs e)
        {
            AnimateItem("PnlVoicemail", 100);
            AnimateItem("PnlDelete", 24);
        }

        private void ToggleButtonVoicemail_Unchecked(object sender, RoutedEventArgs e)
        {
            AnimateItem("PnlVoicemail", 24);
        }

        private void ToggleButtonDelete_Checked(object sender, RoutedEventArgs e)
        {
            AnimateItem("PnlDelete", 110);
        }
        private void ToggleButtonDelete_Unchecked(object sender, RoutedEventArgs e)
        {
            AnimateItem("PnlDelete", 24);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking the toggle raises ToggleButtonDelete_Unchecked, which collapses PnlDelete
            // to 24.
            tglDelete.IsChecked = false;
        }

        #region INavigationAware Members

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Because the instance is shared and always accepts navigation, the same view and its
            // panel states are reused on every visit.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (mViewModel != null)
                mViewModel.ClearDevsThreaded();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (mViewModel != null)
                mViewModel.GetDevsThreaded();
        }
        #endregion
    }
}
