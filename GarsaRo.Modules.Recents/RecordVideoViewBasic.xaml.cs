/*
 * Code-behind for a video recording view, created anew for each request. The imported
 * RecordVideoViewModel becomes the DataContext and receives the pnlVideo panel, and it is told
 * whenever that panel changes size. A VideoModel attached property can also supply the model. On
 * Prism navigation to the view it sets the address and registers the model's managers; on leaving
 * it clears state and unregisters them.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Controls;

namespace GarsaRo.Modules.Recents
{
    /// <summary>
    /// Interaction logic for RecordVideoViewBasic.xaml
    /// </summary>
    [Export("RecordVideoViewBasic")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RecordVideoViewBasic : UserControl, INavigationAware
    {

        private RecordVideoViewModel mVideoModel;

        public RecordVideoViewBasic()
        {
            InitializeComponent();
        }

        [Import]
        public RecordVideoViewModel VideoModel
        {
            get
            {
                return mVideoModel;
            }
            set
            {
                mVideoModel = value;
                DataContext = mVideoModel;
                // Passes the actual pnlVideo element to the view model. Every assignment repeats
                // this, including one made through the attached property.
                mVideoModel.PnlVideo = pnlVideo;
            }
        }

        /// <summary>
        /// Registered under the same name as the CLR property. When set, its callback forwards the
        /// value to VideoModel, and it binds two-way unless a binding specifies otherwise.
        /// </summary>
        public static readonly DependencyProperty VideoModelProperty =
            DependencyProperty.RegisterAttached("VideoModel",
                typeof(RecordVideoViewModel), typeof(RecordVideoViewBasic),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnVideoModelChanged)));

        private static void OnVideoModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Values set on other element types, and null or wrongly typed values, are ignored, so
            // the current model stays in place.
            if (d == null || !(d is RecordVideoViewBasic))
            {
                return;
            }
            if (e.NewValue == null || !(e.NewValue is RecordVideoViewModel))
            {
                return;
            }

            (d as RecordVideoViewBasic).VideoModel = (RecordVideoViewModel)e.NewValue;
        }

        private void pnlVideo_SizeChanged(object sender, EventArgs e)
        {
            // Guards against a size change arriving while no view model has been assigned.
            if(mVideoModel == null)
            {
                return;
            }
            mVideoModel.ResizeVideo();            
        }

        //INavigationAware
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        //INavigationAware
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // State is cleared before the managers are unregistered.
            mVideoModel.ClearState();
            mVideoModel.UnregisterManagers();
        }

        //INavigationAware
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Any exception while reading ADDRESS or setting Address is caught and written to the
            // console. RegisterManagers below runs in either case.
            try
            {
                string address = navigationContext.Parameters["ADDRESS"];
                mVideoModel.Address = address;
            }
            catch
            {
                Console.WriteLine("RecordVideoViewBasic: No EventArgs address data");
            }
            mVideoModel.RegisterManagers();
        }
    }
}
