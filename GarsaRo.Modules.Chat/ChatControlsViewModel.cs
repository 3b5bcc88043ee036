/*
 * Backs the chat input bar: it holds the typed text, enables sending only while that text is
 * non-empty, and routes a send to ChatMan.sendSMS or ChatMan.sendMessage depending on IsInt.
 * setAddress has to be called first, because sends, file picks and recording navigation all use
 * the stored address. For IsInt, setAddress also asks RatesMan for a rate, which comes back
 * through onRatesNumber into MessageCost. The emoticon panel lives in a region of a child region
 * manager created in the constructor, and ShowEmots, HideEmots and EmotsFlip toggle it. Emoticons
 * picked there are spliced into MessageText at the selection last reported through SetSelection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;
using GarsaRo.Infrastructure;

namespace GarsaRo.Modules.Chat
{
    /// <summary>
    /// NonShared creation gives each importer its own instance, so text, address, selection and
    /// emoticon state are kept per chat view.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ChatControlsViewModel : NotificationObject, IRatesClient
    {
        [ImportingConstructor]
        public ChatControlsViewModel(IRegionManager regionManager)
        {
            this.mRegMan = regionManager;

            // The child region manager scopes RegionControlsSubview to this instance, so region
            // names registered through it do not collide with those of other instances.
            ScopedRegionManager = mRegMan.CreateRegionManager();

            // The handlers ignore the command parameter, and no command has a CanExecute, so the
            // send button's state comes from MessageButtonEnabled instead.
            ClickFileCommand = new DelegateCommand<object>(ClickFileExecute);
            ClickVideoCommand = new DelegateCommand<object>(ClickVideoExecute);
            ClickImageCommand = new DelegateCommand<object>(ClickImageExecute);
            ClickAudioCommand = new DelegateCommand<object>(ClickAudioExecute);
            ClickSendCommand = new DelegateCommand<object>(ClickSendExecute);
        }

        [Import]
        public EmotsViewModel EmotsModel
        {
            get { return mEmotsModel; }
            set
            {
                mEmotsModel = value;
                RaisePropertyChanged(() => EmotsModel);
            }
        }

        [Import]
        public IWebApi WebApi
        {
            get { return mWebApi; }
            set { mWebApi = value; }
        }

        [Import]
        public IRatesManager RatesMan
        {
            get { return mRatesMan; }
            set { mRatesMan = value; }
        }

        public IRegionManager ScopedRegionManager
        {
            get { return mScopedRegionManager; }
            set
            {
                mScopedRegionManager = value;
                RaisePropertyChanged(() => ScopedRegionManager);
            }
        }

        public IRegionManager RegMan
        {
            get { return mRegMan; }
            set { mRegMan = value; }
        }

        [Import]
        public IChatManager ChatMan
        {
            get { return mChatMan; }
            set { mChatMan = value; }
        }

        [Import]
        public WindowsModel WindModel
        {
            get { return mWindModel; }
            set { mWindModel = value; }
        }

        [Import]
        public PelneDex RennoZa
        {
            get { return mRennoZa; }
            set { mRennoZa = value; }
        }

        public bool IsInt
        {
            get { return mIsInt; }
            set
            {
                mIsInt = value;
                RaisePropertyChanged(() => this.IsInt);
            }
        }

        public bool MessageButtonEnabled
        {
            get { return mMessageButtonEnabled; }
            set
            {
                mMessageButtonEnabled = value;
                RaisePropertyChanged(() => this.MessageButtonEnabled);
            }
        }

        public string MessageText
        {
            get { return mMessageText; }
            set
            {
                mMessageText = value;
                RaisePropertyChanged(() => this.MessageText);
                // The button follows the text: null or "" disables it, and any character enables
                // it. PushedEmot and sendMessage both go through this setter, so they update the
                // button too.
                MessageButtonEnabled = !String.IsNullOrEmpty(mMessageText);
            }
        }

        public bool AttVis
        {
            get { return mAttVis; }
            set
            {
                mAttVis = value;
                RaisePropertyChanged(() => this.AttVis);
            }
        }

        public string MessageCost
        {
            get { return mMessageCost; }
            set
            {
                mMessageCost = value;
                RaisePropertyChanged(() => this.MessageCost);
            }
        }

        /// <summary>
        /// Must run before any send; until then mAddress is "" and sendMessage does nothing. AttVis
        /// is the inverse of IsInt. Only the IsInt case starts a rate lookup, whose answer is
        /// delivered to onRatesNumber.
        /// </summary>
        public void setAddress(string address, bool isInt)
        {
            mAddress = address;
            IsInt = isInt;
            AttVis = !isInt;
            if (mIsInt)
            {
                mRatesMan.getRatesNumber(this, address);
            }
        }

        public void HideEmots()
        {
            // Count is re-read on each pass and the first view is removed, so the region is
            // emptied however many views navigation has put there.
            IViewsCollection lCol = mScopedRegionManager.Regions["RegionControlsSubview"].Views;
            while (lCol.Count() > 0)
            {
                object lVis = lCol.FirstOrDefault();
                mScopedRegionManager.Regions["RegionControlsSubview"].Remove(lVis);
            }
            mEmotsVisible = false;
        }

        public void ShowEmots()
        {
            // This only requests navigation; mEmotsVisible and the emoticon callback are set in
            // navigationCompleted once it succeeds.
            mScopedRegionManager.RequestNavigate("RegionControlsSubview", new Uri("EmotsViewBasic", UriKind.Relative), (res) => { this.navigationCompleted(res); });
        }

        private void navigationCompleted(NavigationResult res)
        {
            // On a failed navigation the flag stays false, so the next EmotsFlip tries to show the
            // panel again.
            if (res.Error == null)
            {
                mEmotsVisible = true;
                IViewsCollection lCol = mScopedRegionManager.Regions["RegionControlsSubview"].Views;
                if (lCol.Count() > 0)
                {
                    object lVis = lCol.FirstOrDefault();
                    // Only the first view is wired, and only when it is an EmotsViewBasic. Its
                    // view model's PushEmotText setter forwards PushedEmot to every emoticon item.
                    if (lVis is EmotsViewBasic)
                    {
                        EmotsViewModel lModel = (lVis as EmotsViewBasic).ViewModel;
                        lModel.PushEmotText = PushedEmot;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts tx at the selection last stored by SetSelection. Example: with text "hello",
        /// mSelStart 2, mSelLength 1 and tx ":)", the result is "he" + ":)" + "lo" = "he:)lo". With
        /// the caret at the end (mSelStart 5), tx is simply appended.
        /// </summary>
        private void PushedEmot(string tx)
        {
            string lSt = MessageText;
            if (lSt.Length == mSelStart)
            {
                MessageText += tx;
            }
            else
            {
                MessageText = MessageText.Substring(0, mSelStart) + tx + MessageText.Substring(mSelStart + mSelLength);
            }
        }

        /// <summary>
        /// Stores the caret start and selection length that PushedEmot uses; nothing here checks
        /// them against the current MessageText.
        /// </summary>
        public void SetSelection(int sStart, int sLen)
        {
            mSelStart = sStart;
            mSelLength = sLen;
        }


        /// <summary>
        /// Runs when the dialog's OK is accepted. The chosen path is uploaded to the current
        /// address through ChatMan.sendFile, and the dialog reference is released afterwards.
        /// </summary>
        private void openFile_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string fileName = mOpenFileDialog.FileName;
            Console.WriteLine("selected file:" + fileName);
            if (!String.IsNullOrEmpty(fileName))
            {
                mChatMan.sendFile(mAddress, fileName);
            }
            mOpenFileDialog = null;
        }


        /// <summary>
        /// Without an address, nothing is sent and the text is kept. IsInt sends an SMS with "int"
        /// prefixed to the address, so "123" becomes "int123"; otherwise a chat message goes to the
        /// address as is. The box is cleared only after a send, which also disables the button.
        /// </summary>
        private void sendMessage(string mess)
        {
            if (!String.IsNullOrEmpty(mAddress))
            {
                if (mIsInt)
                {
                    mChatMan.sendSMS("int" + mAddress, mess);
                }
                else
                {
                    mChatMan.sendMessage(mAddress, mess);
                }
                MessageText = "";
            }
        }


        // COMMANDS
        public ICommand ClickFileCommand { get; private set; }

        public ICommand ClickVideoCommand { get; private set; }
        public ICommand ClickImageCommand { get; private set; }
        public ICommand ClickAudioCommand { get; private set; }

        public ICommand ClickSendCommand { get; private set; }

        /// <summary>
        /// Returns the visibility being asked for, not the outcome: true means navigation was
        /// requested, and mEmotsVisible stays false until navigationCompleted succeeds.
        /// </summary>
        public bool EmotsFlip()
        {
            if (mEmotsVisible)
            {
                HideEmots();
                return false;
            }
            else
            {
                ShowEmots();
            }
            return true;
        }

        private void ClickFileExecute(object obj)
        {
            // The dialog is kept in a field so openFile_FileOk can read FileName. The handler is
            // attached before ShowDialog, which blocks until the dialog closes.
            mOpenFileDialog = new Microsoft.Win32.OpenFileDialog();

            string filter = "";
            // The filter is built as three "label|patterns" pairs joined by "|": images, audio and
            // video.
            filter += "Image files|*.gif;*.jpeg;*.jpg;*.png";
            filter += "|Audio files|*.mpeg;*.aif;*.aiff;*.aifc;*.3gp;*.wav;*.amr;*.mp3";
            filter += "|Video files|*.mov;*.mp4;*.m4v";

            mOpenFileDialog.Filter = filter;
            mOpenFileDialog.DefaultExt = ".png";
            mOpenFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(openFile_FileOk);
            mOpenFileDialog.ShowDialog();
        }

        // record video
        private void ClickVideoExecute(object obj)
        {
            // The current address travels as the ADDRESS query parameter of the target view. The
            // shadow panel is opened first, then the main, unscoped region manager navigates its
            // region.
            UriQuery q = new UriQuery();
            q.Add("ADDRESS", mAddress);
            mWindModel.MainCollapseWindow.ShowRightSmallShadow(50);
            mRegMan.RequestNavigate("RegionCurrentViewSmallShadow", new Uri("RecordVideoViewBasic" + q.ToString(), UriKind.Relative));

            Console.WriteLine("ClickVideoExecute");
        }

        // record pic
        private void ClickImageExecute(object obj)
        {
            // Same steps as ClickVideoExecute, aimed at the image recording view.
            UriQuery q = new UriQuery();
            q.Add("ADDRESS", mAddress);
            mWindModel.MainCollapseWindow.ShowRightSmallShadow(50);
            mRegMan.RequestNavigate("RegionCurrentViewSmallShadow", new Uri("RecordImageViewBasic" + q.ToString(), UriKind.Relative));

            Console.WriteLine("ClickImageExecute");
        }

        // record audio
        private void ClickAudioExecute(object obj)
        {
            // Same steps as ClickVideoExecute, aimed at the audio recording view.
            UriQuery q = new UriQuery();
            q.Add("ADDRESS", mAddress);
            mWindModel.MainCollapseWindow.ShowRightSmallShadow(50);
            mRegMan.RequestNavigate("RegionCurrentViewSmallShadow", new Uri("RecordAudioViewBasic" + q.ToString(), UriKind.Relative));

            Console.WriteLine("ClickAudioExecute");
        }

        private void ClickSendExecute(object obj)
        {
            // Empty text is ignored here as well as by the button state, since the command itself
            // can always execute.
            if (!String.IsNullOrEmpty(mMessageText))
            {
                sendMessage(mMessageText);
            }
        }

        /// <summary>
        /// Starts empty so that sendMessage sends nothing before setAddress. It is also compared
        /// with the number in onRatesNumber.
        /// </summary>
        string mAddress = "";
        private string mMessageText = "";
        private bool mIsInt;
        private bool mMessageButtonEnabled;
        private string mMessageCost;
        /// <summary>
        /// Starts true, matching the non-IsInt case.
        /// </summary>
        bool mAttVis = true;

        /// <summary>
        /// Set only by navigationCompleted and HideEmots; EmotsFlip reads it to choose its branch.
        /// </summary>
        bool mEmotsVisible;
        /// <summary>
        /// mSelStart and mSelLength are written by SetSelection and read by PushedEmot.
        /// </summary>
        int mSelStart;
        int mSelLength;

        private EmotsViewModel mEmotsModel;

        /// <summary>
        /// Holds the dialog between ClickFileExecute and openFile_FileOk, after which it is set
        /// back to null.
        /// </summary>
        private Microsoft.Win32.OpenFileDialog mOpenFileDialog;

        private IWebApi mWebApi;
        private IRatesManager mRatesMan;
        private IRegionManager mScopedRegionManager;
        private IRegionManager mRegMan;

        private IChatManager mChatMan;
        private WindowsModel mWindModel;

        private PelneDex mRennoZa;

        #region IRatesClient Members

        public void onRatesNumber(string number, CRnumber data)
        {
            if(data.sr == null || String.IsNullOrEmpty(data.sr.d))
            {
                MessageCost = "Paid SMS";
            }
            // A rate is shown only for an IsInt address whose number equals the current mAddress
            // and whose data.sr is present, e.g. an r of 0.05 shows "0.05$". An answer for an
            // address replaced by a later setAddress therefore leaves "Paid SMS".
            if (IsInt && (number == mAddress) && data.sr != null)
            {
                MessageCost = data.sr.r+"$";
            }
            else
            {
                MessageCost = "Paid SMS";
            }
            
        }

        public void onRatesCountry(string prefix, CRcountry data)
        {
            
        }

        #endregion
    }
}
