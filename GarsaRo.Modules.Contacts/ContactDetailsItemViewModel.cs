/*
 * Shows one contact entry, with a flag and a label chosen by whether the entry has an off address,
 * and call and SMS prices that are filled in later. updateItem sets the flag and display name at
 * once and, for entries with an off address, asks the rates manager for that number's prices. The
 * manager answers through onRatesNumber, which writes formatted prices into the item data. The
 * imported managers must be set before updateItem runs, because it calls them directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism;
using System;
using RennoZa.Common.Contacts;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Contacts
{
    /// <summary>
    /// NonShared gives each container request its own instance, so every entry keeps its own item
    /// data and its own rate answer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ContactDetailsItemViewModel : NotificationObject, IRatesClient
    {
        IRatesManager mRatesMan;
        [Import]
        public IRatesManager RatesMan
        {
            get { return mRatesMan; }
            set { mRatesMan = value; }
        }

        ICountriesManager mCountMan;
        [Import]
        public ICountriesManager CountMan
        {
            get { return mCountMan; }
            set { mCountMan = value; }
        }

        PelneDex mRennoZa;
        [Import]
        public PelneDex RennoZa
        {
            get { return mRennoZa; }
            set { mRennoZa = value; }
        }

        /// <summary>
        /// The ItemData and ContactData setters raise no change notice; the view sees new values
        /// only through Flag and DisplayName, which updateItem sets.
        /// </summary>
        ContactItemDataModel mItemData;
        public ContactItemDataModel ItemData
        {
            get { return mItemData; }
            set { mItemData = value; }
        }

        ContactDetailsViewModel mContactData;
        public ContactDetailsViewModel ContactData
        {
            get { return mContactData; }
            set { mContactData = value; }
        }

        ImageSource mFlag;
        public ImageSource Flag
        {
            get { return mFlag; }
            set { mFlag = value; RaisePropertyChanged(() => Flag); }
        }

        String mDisplayName;
        public String DisplayName
        {
            get { return mDisplayName; }
            set { mDisplayName = value; RaisePropertyChanged(() => DisplayName); }
        }

        public void updateItem(ContactItemDataModel newData, ContactDetailsViewModel newContact)
        {
            mItemData = newData;
            mContactData = newContact;

            if (mItemData.HasOff)
            {
                String isoNo = mCountMan.getIsoNo(mItemData.AddrOff);
                Flag = mCountMan.getFlagIso(isoNo);
                // The answer arrives later through onRatesNumber on this instance, which reads
                // mItemData, so the data must already be stored above before this call.
                mRatesMan.getRatesNumber(this, mItemData.AddrOff);
            }
            else
            {
                Flag = WpfBitmapConverter.ToWpfBitmap(Properties.Resources.app_icon);
            }

            // Entries with an off address are labelled with that address after a plus sign and a
            // space; all other entries use their own display name.
            if (mItemData.HasOff)
            {
                DisplayName = "+ " + mItemData.AddrOff;
            }
            else
            {
                DisplayName = mItemData.DisplayName;
            }
        }

        WindowsModel mWindModel;
        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }

        IRegionManager mRegionManager;
        [Import]
        public IRegionManager RegionManager
        {
            get { return mRegionManager; }
            set { mRegionManager = value; }
        }

        public void onRatesNumber(System.String number, CRnumber data)
        {
            // Only answers whose number contains this entry's address are applied, so a reply for
            // another number leaves the costs unchanged.
            if (number.Contains(mItemData.AddrOff))
            {
                // A negative rate stands for a missing price and shows the not-available text,
                // while a rate of 0 still passes and shows $0.0000. For example, 0.0123 becomes
                // "$0.0123/" followed by the short minute text from the application resources.
                if (data.cr.r > -0.00001)
                {
                    mItemData.CallCost = data.cr.r.ToString("$0.0000/") + mWindModel.Application.FindResource("StringMinuteShort").ToString();
                }
                else
                {
                    mItemData.CallCost = mWindModel.Application.FindResource("StringNA").ToString();
                }
                if (data.sr.r > -0.00001)
                {
                    mItemData.SmsCost = data.sr.r.ToString("$0.0000");
                }
                else
                {
                    mItemData.SmsCost = mWindModel.Application.FindResource("StringNA").ToString();
                }
            }
        }

        public void onRatesCountry(System.String prefix, CRcountry data)
        {
        }

    }

}
