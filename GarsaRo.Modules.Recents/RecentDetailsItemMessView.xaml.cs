/*
 * Code-behind for a control that hosts a RichTextBox named txtLine, plus helpers that work with
 * WPF flow content. One helper replaces the box's whole content with XAML parsed from a string.
 * Another writes that content to a file as a XAML package. A third assembles a FlowDocument in
 * code from a paragraph and a list.
 */
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Resources;
using System.Windows.Controls;

namespace GarsaRo.Modules.Recents
{
    /// <summary>
    /// Interaction logic for RecentDetailsItemMessView.xaml
    /// </summary>
    public partial class RecentDetailsItemMessView : UserControl
    {
        public RecentDetailsItemMessView()
        {
            InitializeComponent();
        }

        private void manipulation()
        {
            // The range spans the whole document, so loading into it replaces all of txtLine's
            // content rather than inserting at the caret.
            TextRange textRange =
                new TextRange(
                    // TextPointer to the start of content in the RichTextBox.
                    txtLine.Document.ContentStart,
                    // TextPointer to the end of content in the RichTextBox.
                    txtLine.Document.ContentEnd
                    );

            string flowDocument =
                    @"<Section xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""><Paragraph><Run>Paragraph 1</Run></Paragraph></Section>";
            // TextRange.Load reads from a stream, so the markup is first encoded as UTF-8 bytes
            // and then wrapped in a MemoryStream.
            byte[] xamlPackage = System.Text.Encoding.UTF8.GetBytes(flowDocument);

            // This stream will encapsulate the XAML text data.
            MemoryStream xamlMemoryStream = new MemoryStream(xamlPackage);

            // Load the XAML from the memory stream.
            textRange.Load(xamlMemoryStream, DataFormats.Xaml);
        }

        private void SaveXamlPackage(string _fileName)
        {
            // Create a TextRange around the entire document.
            TextRange documentTextRange = new TextRange(txtLine.Document.ContentStart, txtLine.Document.ContentEnd);

            // FileMode.Create overwrites any existing file of that name. The XamlPackage format is
            // a zip-based package that keeps images along with the text.
            FileStream fileStream = new FileStream(_fileName, FileMode.Create);
            documentTextRange.Save(fileStream, DataFormats.XamlPackage);
            fileStream.Close();

            FlowDocument doc = new FlowDocument();

        }

        private void flowTest()
        {
            Paragraph paragraph = new Paragraph();
            // The paragraph holds two inlines in order: a Bold that wraps a Run, then a plain Run.
            // Only the first sentence renders bold.
            paragraph.Inlines.Add(new Bold(new Run("Some bold text in the paragraph.")));
            paragraph.Inlines.Add(new Run(" Some text that is not bold."));

            // List resolves to System.Windows.Documents.List, the flow-content list block, because
            // System.Collections.Generic is not imported. Each ListItem wraps one Paragraph, and
            // the items appear in the order they are added.
            List list = new List();
            Paragraph item1 = new Paragraph(new Run("ListItem 1"));
            Paragraph item2 = new Paragraph(new Run("ListItem 2"));
            Paragraph item3 = new Paragraph(new Run("ListItem 3"));
            list.ListItems.Add(new ListItem(item1));
            list.ListItems.Add(new ListItem(item2));
            list.ListItems.Add(new ListItem(item3));

            // Blocks render top to bottom in insertion order, with the paragraph first and the
            // list second.
            FlowDocument document = new FlowDocument();
            document.Blocks.Add(paragraph);
            document.Blocks.Add(list);
        }

        private void txtLine_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
