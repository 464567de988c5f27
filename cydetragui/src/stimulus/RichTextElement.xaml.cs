/*
 * Shows a flow document in a rich text box that the base document element sets up, resizes and
 * scales it on request, and leaves editing on Ctrl+Enter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using cydetra.gui;
using core.project;
using core.util;
using System.Windows.Documents;
using System.Windows.Input;

namespace cydetra.gui.stimulus
{
    /// <summary>
    /// Interaction logic for RichTextElement.xaml
    /// </summary>
    public partial class RichTextElement : AbstractDocumentElement
    {
        public RichTextElement(FlowDocument document_, bool isEditable) : base ()
        {
            InitializeComponent();
            initDocumentElement(richTextBox, document_);
        }

        public override void setScale(double newWidth, double newHeight, double scaleX, double scaleY)
        {
            Width = newWidth;
            Height = newHeight;
            // A layout transform is applied before layout, unlike a render transform, so the
            // container arranges the box at its scaled size.
            LayoutTransform = new ScaleTransform(scaleX, scaleY);
        }
        public override void setWidth(double newWidth, double scaleX)
        {
            Width = newWidth;
        }
        public override void setHeight(double newHeight, double scaleY)
        {
            Height = newHeight;
        }

        private void onKeyDown(object sender, KeyEventArgs e)
        {
            // The modifiers must be exactly Control, so Ctrl+Shift+Enter does not disable.
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.Control)
            {
                disable();
            }
        }
    }
}
