using System.ComponentModel.Composition;
using System.Windows.Controls;
using GarsaRo.Infrastructure;
using GarsaRo.Modules.MainMenu.Interfaces;

namespace GarsaRo.Modules.MainMenu
{
  /// <summary>
  /// Interaction logic for MainMenuViewBasic.xaml
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [ViewExport("MainMenuViewBasic")]
  public partial class MainMenuViewBasic : UserControl
  {
    public MainMenuViewBasic()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The menu view model becomes the DataContext as soon as MEF imports it.
    /// </summary>
    [Import]
    public IMainMenuViewModel ViewModel
    {
      set { DataContext = value; }
    }
  }
}
