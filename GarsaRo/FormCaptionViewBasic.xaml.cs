using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using GarsaRo.Infrastructure;

namespace GarsaRo
{
    /// <summary>
    /// Caption bar of the borderless main window. Dragging is done by the Shell's caption host;
    /// the buttons act on the main window through the shared WindowsModel, which the Shell fills
    /// before it navigates here (the Shell itself is still being composed then, so it cannot be
    /// imported).
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ViewExport("FormCaptionViewBasic")]
    public partial class FormCaptionViewBasic : UserControl
    {
        private WindowsModel mWindModel;

        public FormCaptionViewBasic()
        {
            InitializeComponent();
        }

        [Import]
        public WindowsModel WindModel
        {
            set { mWindModel = value; }
        }

        private void MinToTray_Click(object sender, RoutedEventArgs e)
        {
            mWindModel.MainCollapseWindow.MinToTray();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing the main window ends the application (ShutdownMode OnMainWindowClose).
            mWindModel.MainWindow.Close();
        }
    }
}
