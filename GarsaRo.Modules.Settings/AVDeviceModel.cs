/*
 * Holds one audio or video device as an integer ID and a display name, and raises a
 * property-change notification whenever either is set so bound views refresh. SettingsViewModel
 * builds these from the phone's device dictionaries, and SettingsDataModel's Select methods find
 * them by ID.
 */
using System;
using Microsoft.Practices.Prism.ViewModel;

namespace GarsaRo.Modules.Settings
{
    public class AVDeviceModel : NotificationObject
    {

        //Members===============================================
        //======================================================
        #region Members

        private int mID;
        private String mDevName;

        #endregion
        //======================================================


        //Gets & Sets ==========================================
        //======================================================
        #region Gets & Sets

        public AVDeviceModel(int _id, String _name)
        {
            // Assigning through the properties rather than the fields means construction also
            // raises change notifications; nothing can be subscribed yet, so they have no effect.
            ID = _id;
            DevName = _name;
        }

        public int ID
        {
            get { return mID; }
            set
            {
                mID = value;
                RaisePropertyChanged(() => ID);
            }
        }

        public String DevName
        {
            get { return mDevName; }
            set
            {
                mDevName = value;
                RaisePropertyChanged(() => DevName);
            }
        }
        #endregion
        //======================================================


        //Events  ==============================================
        //======================================================
        #region Events



        #endregion
        //======================================================
    }
}
