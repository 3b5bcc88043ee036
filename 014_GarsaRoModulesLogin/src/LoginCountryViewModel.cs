/*
 * Represents one selectable country in a list: a display name, a flag image and an ISO code, each
 * raising change notification for bindings. Clicking the item runs MainClickCommand, which passes
 * this item to a callback that the owning list supplies through SelectClicked. The owner therefore
 * decides what a selection means.
 */
using System;

using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Practices.Prism.Regions;

using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;

using Microsoft.Practices.Prism.Commands;

namespace GarsaRo.Modules.Login
{
    public class LoginCountryViewModel : NotificationObject
    {

        public LoginCountryViewModel()
        {
            MainClickCommand = new DelegateCommand<object>(MainClickExecute);
        }

        /// <summary>
        /// Write-only from outside; the owner sets it once for each item it creates.
        /// </summary>
        Action<LoginCountryViewModel> mSelectClicked;

        public Action<LoginCountryViewModel> SelectClicked
        {
            set
            {
                mSelectClicked = value;
            }
        }

        string mName;

        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                mName = value;
                RaisePropertyChanged(() => this.Name);
            }
        }

        ImageSource mFlag;

        public ImageSource Flag
        {
            get
            {
                return mFlag;
            }
            set
            {
                mFlag = value;
                RaisePropertyChanged(() => this.Flag);
            }
        }

        string mIso;

        public string Iso
        {
            get
            {
                return mIso;
            }
            set
            {
                mIso = value;
                RaisePropertyChanged(() => this.Iso);
            }
        }
        
        public ICommand MainClickCommand { get; private set; }

        void MainClickExecute(object obj)
        {

            // Items created without a callback ignore clicks.
            if (mSelectClicked != null)
            {

                mSelectClicked(this);
            }
        }

        


    }
}
