/*
 * Backs one country entry of a pickable list: name, flag and ISO code each raise a change
 * notification when set, so bound controls refresh. A click runs MainClickCommand, which passes
 * the entry itself to the callback the owner stored through SelectClicked; until one is set the
 * click does nothing.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

namespace GarsaRo.Infrastructure
{
    public class CountryViewModel : NotificationObject
    {
        private Action<CountryViewModel> mSelectClicked;

        /* Constructor and destructor */
        public CountryViewModel()
        {
            // The command's parameter is ignored; the entry passes itself instead.
            MainClickCommand = new DelegateCommand<object>(MainClickExecute);
        }


        /* Objects */
        public Action<CountryViewModel> SelectClicked
        {
            // Write-only: assigning again replaces the earlier callback.
            set { mSelectClicked = value; }
        }


        /* Members */
        private string mName;
        public string Name
        {
            get { return mName; }
            set { mName = value; RaisePropertyChanged(() => this.Name); }
        }

        private ImageSource mFlag;
        public ImageSource Flag
        {
            get { return mFlag; }
            set { mFlag = value; RaisePropertyChanged(() => this.Flag); }
        }

        private string mIso;
        public string Iso
        {
            get { return mIso; }
            set { mIso = value; RaisePropertyChanged(() => this.Iso); }
        }


        /* Commands */
        public ICommand MainClickCommand { get; private set; }
        private void MainClickExecute(object obj)
        {
            if (mSelectClicked != null) mSelectClicked(this);
        }

    }
}
