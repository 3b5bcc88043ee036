/*
 * Provides the chat input control. MEF creates a new instance for each import and injects both
 * models, and the view model setter makes the chat view model the DataContext and turns
 * EmoticonsContent into a scoped region. Prism navigation passes the address and ISINT flag on to
 * the view model. Typing, caret moves and button clicks are forwarded to the view model. When the
 * emoticon panel loses focus, a short-lived thread hides it again through the application
 * dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using GarsaRo.Infrastructure;
using System.ComponentModel.Composition;
using System;
using System.Threading;
using System.Windows.Data;

namespace GarsaRo.Modules.Chat
{
    [ViewExport("ChatControlsViewBasic")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ChatControlsViewBasic : UserControl, INavigationAware
    {
        private WindowsModel mWindModel;
        private ChatControlsViewModel mViewModel;

        public ChatControlsViewBasic()
        {
            this.InitializeComponent();
            this.PnlPaidHeader.Opacity = 1.0;
        }

        [Import]
        public WindowsModel WindModel
        {
            get { return this.mWindModel; }
            set { this.mWindModel = value; }
        }

        [Import]
        public ChatControlsViewModel ViewModel
        {
            set
            {
                this.mViewModel = value;
                this.DataContext = value;

                // Attaching the scoped region manager and the region name makes EmoticonsContent a
                // region, so views navigated to RegionControlsSubview through that manager appear
                // inside this control.
                RegionManager.SetRegionManager(this.EmoticonsContent, this.mViewModel.ScopedRegionManager);
                RegionManager.SetRegionName(this.EmoticonsContent, ChatRegionNames.RegionControlsSubview); 
					
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A TextBox binding normally writes back on LostFocus. Forcing UpdateSource pushes
            // every keystroke to the view model, and UpdateTarget then shows what the source holds
            // afterwards.
            BindingExpression be = this.txtMessage.GetBindingExpression(TextBox.TextProperty);
            be.UpdateSource();
            be.UpdateTarget();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var contactId = navigationContext.Parameters["CONTACTID"];
            var jId = navigationContext.Parameters["ADDRESS"];
            // Convert.ToBoolean yields false when ISINT is absent, accepts "true" or "false" in
            // any case, and throws FormatException for other text.
            var isInt = Convert.ToBoolean(navigationContext.Parameters["ISINT"]);

            mViewModel.setAddress(jId, isInt);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Focus moves to the panel only when EmotsFlip returns true, so that its LostFocus
            // handler can close it later.
            if (mViewModel.EmotsFlip())
            {
               this.EmoticonsContent.Focus();
            }
        }

        private void txtMessage_SelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            mViewModel.SetSelection(this.txtMessage.SelectionStart, this.txtMessage.SelectionLength);
        }

        private void EmoticonsContent_LostFocus(object sender, RoutedEventArgs e)
        {
            // Waits 200 ms off the UI thread, then runs HideEmots through Dispatcher.Invoke so the
            // bound view model changes on the UI thread.
            var autoCloseThread = new Thread(() =>
                {
                    System.Threading.Thread.Sleep(200);
                    //invoke on UI thread
                    mWindModel.Application.Dispatcher.Invoke(new Action(() =>
                    {
                        mViewModel.HideEmots();
                    }));
                });
            autoCloseThread.Start(); //Run thread 

        }

        private void EmoticonsContent_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        
    }
}
