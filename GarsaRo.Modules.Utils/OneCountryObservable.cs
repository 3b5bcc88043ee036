/*
 * Country entry that raises change notifications: each property setter stores the value and then
 * calls RaisePropertyChanged, so bound views update even when the same value is assigned again.
 * MEF exports it as non-shared, which gives every import a new instance built with the
 * parameterless constructor. The other constructors fill the properties by hand, and one of them
 * copies a OneCountry.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Media.Imaging;

namespace GarsaRo.Modules.Utils
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class OneCountryObservable : NotificationObject
    {

        public OneCountryObservable()
        {
        }

        /// <summary>
        /// Leaves Flag null.
        /// </summary>
        public OneCountryObservable(string newName, string newAcronim, string newNumber)
        {
            this.Name = newName;
            this.Acronim = newAcronim;
            this.Number = newNumber;
        }

        public OneCountryObservable(string newName, string newAcronim, string newNumber, BitmapSource newFlag)
        {
            this.Name = newName;
            this.Acronim = newAcronim;
            this.Number = newNumber;
            this.Flag = newFlag;
        }

        /// <summary>
        /// Copies the reference to the flag, not the image itself; a null source throws
        /// NullReferenceException.
        /// </summary>
        public OneCountryObservable(OneCountry source)
        {
            this.Name = source.Name;
            this.Acronim = source.Acronim;
            this.Number = source.Number;
            this.Flag = source.Flag;
        }

        private string mName;
        public string Name
        {
            get { return mName; }
            set
            {
                mName = value;
                RaisePropertyChanged(() => this.Name);
            }
        }

        private string mAcronim;
        public string Acronim
        {
            get { return mAcronim; }
            set
            {
                mAcronim = value;
                RaisePropertyChanged(() => this.Acronim);
            }
        }

        private string mNumber;
        public string Number
        {
            get { return mNumber; }
            set
            {
                mNumber = value;
                RaisePropertyChanged(() => this.Number);
            }
        }

        private BitmapSource mFlag;
        public BitmapSource Flag
        {
            get { return mFlag; }
            set
            {
                mFlag = value;
                RaisePropertyChanged(() => this.Flag);
            }
        }
    }
}
