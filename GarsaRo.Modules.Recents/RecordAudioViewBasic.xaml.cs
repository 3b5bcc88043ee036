/*
 * Code-behind for the audio recording view, exported by name for region navigation, with a new
 * instance for each import. MEF sets AudioModel, which also becomes the DataContext. Navigating in
 * copies the ADDRESS parameter to the model and registers its managers; navigating out clears the
 * model's button state and then unregisters them.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

using Microsoft.Practices.Prism.Regions;

namespace GarsaRo.Modules.Recents
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("RecordAudioViewBasic")]
    /// <summary>
    /// Interaction logic for RecordAudioViewBasic.xaml
    /// </summary>
    public partial class RecordAudioViewBasic : UserControl, INavigationAware
    {
        RecordAudioViewModel mAudioModel = null;

        public RecordAudioViewBasic()
        {
            InitializeComponent();
            
        }

        /// properties
        [Import]
        public RecordAudioViewModel AudioModel
        {
            get { return mAudioModel; }
            set
            {
                mAudioModel = value;
                DataContext = mAudioModel;
            }
        }


        #region INavigationAware Members

        /// <summary>
        /// Returning true lets the region reuse this instance for every navigation request to this
        /// view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return (true);
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            mAudioModel.ClearState();
            mAudioModel.UnregisterManagers();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing or unreadable ADDRESS is logged to the console and leaves Address
            // unchanged; RegisterManagers still runs afterwards.
            try
            {
                String address = navigationContext.Parameters["ADDRESS"];
                mAudioModel.Address = address;
            }
            catch
            {
                System.Console.WriteLine("RecordAudioViewBasic: no EventArgs address data");
            }


            
            mAudioModel.RegisterManagers();
        }

        #endregion
    }
}
