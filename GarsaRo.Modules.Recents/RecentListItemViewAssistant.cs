/*
 * Renders a recents row's text into a RichTextBox through the attached BoundDocument property. A
 * value prefixed with <Call> becomes a single call-type icon, and one prefixed with <Message>
 * becomes inlines built by an IMessageConverter taken from the shared composition container. Each
 * change clears the box and rebuilds it, with the TextChanged hook removed during the rebuild and
 * restored afterward. When the binding's trigger is PropertyChanged or Explicit, user edits flow
 * back by saving the document as XAML into the property, which re-enters the same change callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;
using GarsaRo.Infrastructure.Interfaces;
using RennoZa.Common.History;

namespace GarsaRo.Modules.Recents
{
    public static class RecentListItemViewAssistant
    {
        private static CompositionContainer mCompositionContainer;
        /// <summary>
        /// Static container read only by the &lt;Message&gt; branch, so it must be assigned before
        /// any such value is bound.
        /// </summary>
        [Import]
        public static CompositionContainer CompContainer
        {
            get { return RecentListItemViewAssistant.mCompositionContainer; }
            set { RecentListItemViewAssistant.mCompositionContainer = value; }
        }

        /// <summary>
        /// Attached string property with a null default that binds two-way by default, so a binding
        /// on it also writes edits back to its source. Each change runs OnBoundDocumentChanged.
        /// </summary>
        public static readonly DependencyProperty BoundDocument =
            DependencyProperty.RegisterAttached(
                "BoundDocument", typeof(string), typeof(RecentListItemViewAssistant),
                    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBoundDocumentChanged));

        private static void OnBoundDocumentChanged(
                DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only RichTextBox targets are drawn; on any other element the value is stored and
            // nothing else happens.
            var richTextBox = d as RichTextBox;
            if (richTextBox == null)
                return;

            // Unhooked before the blocks are cleared and refilled, so these programmatic edits do
            // not fire HandleTextChanged and write back into the property mid-rebuild.
            RemoveEventHandler(richTextBox);

            string xamlContent = GetBoundDocument(d);
            // Cleared even for null or empty values, which leave the box blank.
            richTextBox.Document.Blocks.Clear();
            if (!String.IsNullOrEmpty(xamlContent))
            {
                // An IndexOf of 0 means the marker is a prefix: for "<Call>CtCallDialed" the
                // Substring leaves "CtCallDialed" to parse. A marker found later in the text
                // matches neither branch, and the box stays empty.
                if (xamlContent.IndexOf("<Call>") == 0)
                {
                    xamlContent = xamlContent.Substring("<Call>".Length);

                    System.Drawing.Bitmap icon = null;
                    // An unknown type name leaves icon null, so the box stays empty for that row.
                    // The name is parsed back: an aliased call type prints as any of its names.
                    CallTypeE callType;
                    Enum.TryParse(xamlContent, out callType);
                    switch (callType)
                    {
                        case CallTypeE.CtCallMissed: icon = Recents.Properties.Resources.recents_details_missed_call_big; break;
                        case CallTypeE.CtCallNotAnswered: icon = Recents.Properties.Resources.recents_details_failed_call_big; break;
                        case CallTypeE.CtCallRecieved: icon = Recents.Properties.Resources.recents_details_incoming_call_big; break;
                        case CallTypeE.CtCallDialed: icon = Recents.Properties.Resources.recents_details_outgoing_call_big; break;
                        case CallTypeE.CtVoicemailNew: icon = Recents.Properties.Resources.recents_details_voicemail_new_big; break;
                        // New and unheard voicemail share the same icon.
                        case CallTypeE.CtVoicemailUnheard: icon = Recents.Properties.Resources.recents_details_voicemail_new_big; break;
                        case CallTypeE.CtVoicemailOld: icon = Recents.Properties.Resources.recents_details_voicemail_old_big; break;
                    }
                    if (icon != null)
                    {
                        // The icon is drawn at a fixed 18 by 11 size and wrapped in an
                        // InlineUIContainer so the image can sit in the paragraph's inline flow.
                        System.Windows.Controls.Image ico = new System.Windows.Controls.Image();
                        ico.Source = WpfBitmapConverter.ToWpfBitmap(icon);
                        ico.Width = 18;
                        ico.Height = 11;
                        InlineUIContainer img = new InlineUIContainer(ico);
                        Paragraph pg = new Paragraph();
                        pg.Inlines.Add(img);
                        
                        richTextBox.Document.Blocks.Add(pg);
                    }
                }
                else if (xamlContent.IndexOf("<Message>") == 0)
                {
                    xamlContent = xamlContent.Substring("<Message>".Length);
                    // Resolved from the container on every change rather than cached. The
                    // converter turns the remaining text into inlines, which are added in order to
                    // one paragraph.
                    GarsaRo.Infrastructure.Interfaces.IMessageConverter inlConv = CompContainer.GetExportedValue<IMessageConverter>();
                    List<Inline> inlines = inlConv.getInlines(xamlContent);

                    FlowDocument flowdoc = new FlowDocument();
                    Paragraph paragraph = new Paragraph();

                    for (int i = 0; i < inlines.Count; i++)
                    {
                        paragraph.Inlines.Add(inlines[i]);
                    }

                    richTextBox.Document.Blocks.Add(paragraph);
                }
            }

            // Re-hooked after the rebuild. The binding's trigger is read again here, so a replaced
            // binding takes effect from this value on.
            AttachEventHandler(richTextBox);
        }

        private static void RemoveEventHandler(RichTextBox box)
        {
            var b = BindingOperations.GetBinding(box, RecentListItemViewAssistant.BoundDocument);
            // Only PropertyChanged or Explicit triggers are hooked; Default and LostFocus leave
            // TextChanged untouched. This is the same test as in AttachEventHandler, so removal
            // and attachment stay paired.
            if (b != null && b.UpdateSourceTrigger != UpdateSourceTrigger.Default)
            {
                if (b.UpdateSourceTrigger == UpdateSourceTrigger.LostFocus) return;
                box.TextChanged -= HandleTextChanged;
            }
        }

        private static void AttachEventHandler(RichTextBox box)
        {
            var b = BindingOperations.GetBinding(box, RecentListItemViewAssistant.BoundDocument);
            if (b != null && b.UpdateSourceTrigger != UpdateSourceTrigger.Default)
            {
                if (b.UpdateSourceTrigger == UpdateSourceTrigger.LostFocus) return;
                box.TextChanged += HandleTextChanged;
            }
        }

        private static void HandleTextChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as RichTextBox;
            // Serializes the whole document as XAML, decodes the bytes with the system default
            // encoding and stores the text in the property. That re-runs OnBoundDocumentChanged on
            // this box with the saved text.
            var documentTextRange = new TextRange(box.Document.ContentStart, box.Document.ContentEnd);
            using (var ms = new System.IO.MemoryStream())
            {
                documentTextRange.Save(ms, DataFormats.Xaml);
                string xamlContent = System.Text.Encoding.Default.GetString(ms.ToArray());
                RecentListItemViewAssistant.SetBoundDocument(box, xamlContent);
            }
        }

        public static string GetBoundDocument(DependencyObject dp)
        {
            // Returns null when the value is unset or is not a string.
            return dp.GetValue(RecentListItemViewAssistant.BoundDocument) as string;
        }

        public static void SetBoundDocument(DependencyObject dp, string value)
        {
            dp.SetValue(RecentListItemViewAssistant.BoundDocument, value);
        }
    }
}
