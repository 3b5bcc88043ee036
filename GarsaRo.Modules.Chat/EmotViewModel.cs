/*
 * View model for one emoticon. It holds the image and its text, and its click command hands that
 * text to whatever callback the owner assigned to PushEmotText.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Media;

namespace GarsaRo.Modules.Chat
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class EmotViewModel : NotificationObject
    {
        private string mEmotText;
        private ImageSource mEmoticon;
        /// <summary>
        /// Null until a consumer assigns it; while null, MainClickExecute does nothing.
        /// </summary>
        public Action<string> PushEmotText;

        public EmotViewModel()
        {
            MainClickCommand = new DelegateCommand<object>(MainClickExecute);
        }

        public string EmotText
        {
            get { return mEmotText; }
            set
            {
                // Unlike Emoticon, no PropertyChanged is raised here; the value is read when the
                // command runs.
                mEmotText = value;
                
            }
        }

        public ImageSource Emoticon
        {
            get { return mEmoticon; }
            set
            {
                mEmoticon = value;
                RaisePropertyChanged(() => Emoticon);
            }
        }

        #region Commands
        public ICommand MainClickCommand { get; private set; }
        #endregion

        #region Command Implementations

        private void MainClickExecute(object obj)
        {
            if (PushEmotText != null)
                PushEmotText(EmotText);
        }
        #endregion

    }
}
