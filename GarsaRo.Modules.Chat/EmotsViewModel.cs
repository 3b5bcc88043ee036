/*
 * Builds the emoticon list once, in the constructor, by asking the container for an EmotViewModel
 * per entry of the emoticon library and copying each entry's text and image into it. As a shared
 * export, one instance and one list serve every importer. PushEmotText has only a setter:
 * assigning it hands the callback to every item already in the list, so the most recent assignment
 * decides where a chosen emoticon's text goes.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Collections.ObjectModel;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Regions;
using System;
using RennoZa.Common.DataTypes;

namespace GarsaRo.Modules.Chat
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EmotsViewModel 
    {
        System.Collections.ObjectModel.ObservableCollection<EmotViewModel> mEmots = new System.Collections.ObjectModel.ObservableCollection<EmotViewModel>();

        

        [ImportingConstructor]
        public EmotsViewModel(CompositionContainer compCont, EmotLib emotLib)
        {
            this.CompCont = compCont;
            mEmotLib = emotLib;
            Initialize();
        }

        public System.Collections.ObjectModel.ObservableCollection<EmotViewModel> Emots
        {
            get { return mEmots; }
            set { mEmots = value; }
        }

        public CompositionContainer CompCont
        {
            get { return mCompCont; }
            set { mCompCont = value; }
        }

        private void Initialize()
        {
            // Items come from the container rather than from new, so their own imports are
            // satisfied; their order follows the dictionary's enumeration.
            foreach (KeyValuePair<EmotEnum, EmotCoupler> kv in mEmotLib.emotDict)
            {
                EmotViewModel em = mCompCont.GetExportedValue<EmotViewModel>();
                em.EmotText = kv.Value.EmotText;
                em.Emoticon = kv.Value.EmotImage;
                mEmots.Add(em);
            }
        }

        public Action<string> PushEmotText
        {
            set
            {
                foreach (EmotViewModel em in mEmots)
                {
                    em.PushEmotText = value;
                }
            }
        }

        EmotLib mEmotLib;
        CompositionContainer mCompCont;
    }
}
