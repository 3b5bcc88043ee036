/*
 * Presents one country for display and offers a select command that only logs a line.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.ViewModel;
using GarsaRo.Infrastructure;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace GarsaRo.Modules.Utils
{
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class OneCountryViewModel : NotificationObject
  {
    public OneCountryViewModel()
    {
      SelectClickCommand = new DelegateCommand<object>(SelectClickExecute);
    }

    private OneCountryObservable mItemData;

    /// <summary>
    /// MEF sets this import after the constructor runs. setCountry writes into ItemData, so it
    /// works only on a composed instance, such as one taken from the container.
    /// </summary>
    [Import]
    public OneCountryObservable ItemData
    {
      get { return mItemData; }
      set { mItemData = value; }
    }

    public void setCountry(OneCountry newCou)
    {
      ItemData.Acronim = newCou.Acronim;
      ItemData.Flag = newCou.Flag;
      ItemData.Name = newCou.Name;
      // A country number of 40 is shown as "(+40)".
      ItemData.Number = "(+" + newCou.Number + ")";
    }

    public ICommand SelectClickCommand
    {
      get;
      private set;
    }

    private void SelectClickExecute(object obj)
    {
      Console.WriteLine("OneCountryViewModel SelectClickExecute");
      return;
    }
  }
}
