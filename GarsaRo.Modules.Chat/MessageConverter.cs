/*
 * Turns one chat line into WPF inline elements with emoticon text replaced by its picture.
 * getInlines fetches the shared EmotLib and lets a root MessageDivider split the line into a
 * binary tree around emoticon matches. It then flattens the tree in reading order and maps each
 * emoticon node to a 20x20 image and each text leaf to a Run.
 */
using System.Windows.Documents;
using System.Collections.Generic;
using System;
using GarsaRo.Infrastructure.Interfaces;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;

namespace GarsaRo.Modules.Chat
{
    [Export(typeof(IMessageConverter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MessageConverter : IMessageConverter
    {
        private CompositionContainer mCompositionContainer;

        [ImportingConstructor]
        public MessageConverter(CompositionContainer container)
        {
            mCompositionContainer = container;
        }

        /// <summary>
        /// An empty line yields an empty list, since the lone root has neither emoticon nor text.
        /// </summary>
        public List<Inline> getInlines(string line)
        {
            var emotLib = mCompositionContainer.GetExportedValue<EmotLib>();
            MessageDivider md = new MessageDivider();
            md.Divide(emotLib, line, 0);
            List<MessageDivider> mdList = new List<MessageDivider>();
            md.Linearize(mdList);
            List<Inline> res = new List<Inline>();
            for (int i = 0; i < mdList.Count; i++)
            {
                // HasEmot is tested first because an emoticon node still holds the whole substring
                // it split, which would otherwise be shown as text.
                if (mdList[i].HasEmot)
                {
                    System.Windows.Controls.Image emotImage = new System.Windows.Controls.Image();
                    emotImage.Source = mdList[i].Emot;
                    emotImage.Width = 20;
                    emotImage.Height = 20;
                    res.Add(new InlineUIContainer(emotImage));
                }
                else if (mdList[i].HasText)
                {
                    res.Add(new Run(mdList[i].Text));
                }
            }
            return res;
        }
    }

    public class MessageDivider
    {
        private string line;
        private bool hasLeft = false;
        private bool hasEmot = false;
        private bool hasRigth = false;
        private EmotCoupler emot;
        private MessageDivider left;
        private MessageDivider right;

        /// <summary>
        /// Example: in "hi :-) yo" no earlier entry occurs, so ":-)" is found at index 3, leaving a
        /// left leaf "hi ", this node's image and a right leaf " yo".
        /// </summary>
        public void Divide(EmotLib emotLib, string line, int startIndex)
        {
            this.line = line;
            // Starting at startIndex is enough because entries before it were absent from the
            // parent's text and so from its substrings.
            for (int i = startIndex; i < emotLib.emotList.Count; i++)
            {
                if (line.Contains(emotLib.getEmot(i).EmotText))
                {
                    int index = line.IndexOf(emotLib.getEmot(i).EmotText);
                    if (index > 0)
                    {
                        hasLeft = true;
                        left = new MessageDivider();
                        left.Divide(emotLib, line.Substring(0, index), i);
                    }
                    hasEmot = true;
                    this.emot = emotLib.getEmot(i);
                    // Only the first occurrence is cut here; later ones fall into the right part,
                    // which restarts at the same i.
                    if ((index + this.emot.EmotText.Length) < line.Length)
                    {
                        hasRigth = true;
                        right = new MessageDivider();
                        right.Divide(emotLib, line.Substring(index + this.emot.EmotText.Length), i);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Appends the left subtree, then this emoticon node, then the right subtree, so the list
        /// keeps the text's order; a node without a match is added as a text leaf.
        /// </summary>
        public void Linearize(List<MessageDivider> list)
        {
            if (!hasLeft && !hasEmot && !hasRigth)
            {
                list.Add(this);
                return;
            }
            if (hasLeft)
            {
                left.Linearize(list);
            }
            if (hasEmot)
            {
                list.Add(this);
            }
            if (hasRigth)
            {
                right.Linearize(list);
            }
        }

        public bool HasEmot { get { return hasEmot; } }
        public System.Windows.Media.ImageSource Emot { get { return emot.EmotImage; } }
        public bool HasText { get { return !String.IsNullOrEmpty(line); } }
        public string Text { get { return line; } }
    }

    public class MessagePart
    {
        public EmotEnum emot;
        public MessagePartType typ;
        public string text;
    }
}
