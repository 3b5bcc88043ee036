/*
 * Code-behind for the image capture view, exported by name for region navigation, with a new
 * instance for each import. The imported RecordImageViewModel becomes the DataContext and is
 * handed the pnlVideo panel from the XAML, and size changes of that panel are passed on to the
 * model. An attached ImageModel dependency property offers a second way to set the model. On
 * arrival ADDRESS is copied in and managers are registered; on leaving they are unregistered.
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
    /// <summary>
    /// Interaction logic for RecordImageViewBasic.xaml
    /// </summary>
    

    [Export("RecordImageViewBasic")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RecordImageViewBasic : UserControl, INavigationAware
    {
        RecordImageViewModel mImageModel = null;




        public RecordImageViewBasic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Attached property that binds two-way by default; its change callback copies a valid
        /// value into the ImageModel property.
        /// </summary>
        public static readonly DependencyProperty ImageModelProperty = DependencyProperty.RegisterAttached(
              "ImageModel", typeof(RecordImageViewModel), typeof(RecordImageViewBasic), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnImageModelChanged));



        private static void OnImageModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Values set on other element types, and null or non-RecordImageViewModel values, are
            // ignored.
            if ((d == null) || !(d is RecordImageViewBasic))
                return;

            if ((e.NewValue == null) || !(e.NewValue is RecordImageViewModel))
                return;

            (d as RecordImageViewBasic).ImageModel = (RecordImageViewModel)e.NewValue;
        }



        /// properties
        [Import]
        public RecordImageViewModel ImageModel
        {
            get { return mImageModel; }
            // MEF sets property imports after the constructor, so pnlVideo already exists from
            // InitializeComponent when it is handed to the model.
            set
            {
                mImageModel = value;
                DataContext = mImageModel;
                mImageModel.PnlVideo = pnlVideo;
            }
        }



        private void pnlVideo_SizeChanged(object sender, EventArgs e)
        {
            // Size changes can arrive before the model is imported and are skipped until then.
            if (mImageModel == null)
                return;
            mImageModel.ResizeVideo();
        }

        #region INavigationAware Members

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return (true);
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            mImageModel.UnregisterManagers();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing ADDRESS is logged and leaves Address unchanged; RegisterManagers runs
            // regardless.
            try
            {
                String address = navigationContext.Parameters["ADDRESS"];
                mImageModel.Address = address;
            }
            catch
            {
                System.Console.WriteLine("RecordImageViewBasic: No EventArgs address data");
            }

            mImageModel.RegisterManagers();
        }

        #endregion
    }
}
