/*
 * Builds the bindable list of countries when the view model is constructed. It reads ISO codes
 * from the countries manager, resolves a new OneCountryViewModel from the MEF container for each
 * code, and fills it from the matching country. Each filled view model is appended to Items.
 */
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.ViewModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using GarsaRo.Infrastructure;
using Microsoft.Practices.Prism.Commands;

namespace GarsaRo.Modules.Utils
{
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class CountriesViewModel : NotificationObject
  {
    private ICountriesManager mCountMan;
    private CompositionContainer mCompCont;
    private WindowsModel mWindModel;
    private ObservableCollection<OneCountryViewModel> mItems = new ObservableCollection<OneCountryViewModel>();

    [ImportingConstructor]
    public CountriesViewModel(ICountriesManager newCountMan,
                              CompositionContainer newCompCont, WindowsModel newWindModel)
    {
      mCountMan = newCountMan;
      mCompCont = newCompCont;
      mWindModel = newWindModel;

      ImportCountries();
    }

    public ObservableCollection<OneCountryViewModel> Items
    {
      get { return mItems; }
      set { mItems = value; }
    }

    private void ImportCountries()
    {
      var list = mCountMan.getIsos();
      foreach (var i in list)
      {
        // OneCountryViewModel is exported NonShared, so each call returns a new instance with its
        // own imported ItemData.
        var myViewData = mCompCont.GetExportedValue<OneCountryViewModel>();
        myViewData.setCountry(mCountMan.getCountryIso(i) as OneCountry);
        Items.Add(myViewData);
      }
    }
  }
}
