/*
 * Base of the elements that show a rich-text document (RichTextElement, QuestionElement). The box
 * starts read-only and not hit-testable, so a press on the text drags the wrapping element;
 * enable makes it editable on top of the other elements, and disable returns to viewing and
 * reports an edited document once through TextChanged. setText replaces the document with a copy
 * and raises nothing.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using cydetra.gui.design;
using core.util;

namespace cydetra.gui.stimulus
{
    public abstract class AbstractDocumentElement : BaseContentElement
    {
        public event EventHandler<FlowDocument> TextChanged;

        private RichTextBox _box;
        private bool _documentChanged;

        public override bool isEnabled => _box != null && !_box.IsReadOnly;

        protected void initDocumentElement(RichTextBox box, FlowDocument document)
        {
            _box = box;
            _box.Document = document;
            _box.IsReadOnly = true;
            _box.IsHitTestVisible = false;
            // keeps the element hit-testable while the box is not
            Background = Brushes.Transparent;
            _box.TextChanged += onBoxTextChanged;
        }

        public void setText(FlowDocument document)
        {
            _box.Document = FlowDocumentExtension.documentFromByteArray(document.toByteArray());
        }

        public override void enable()
        {
            if (isEnabled)
            {
                return;
            }

            _documentChanged = false;
            _box.IsReadOnly = false;
            _box.IsHitTestVisible = true;
            parent.setZIndexInPanel(int.MaxValue);
            _box.Focus();
        }

        public override void disable()
        {
            if (!isEnabled)
            {
                return;
            }

            _box.IsReadOnly = true;
            _box.IsHitTestVisible = false;
            parent.resetZIndexInPanel();

            if (_documentChanged)
            {
                _documentChanged = false;
                TextChanged?.Invoke(this, _box.Document);
            }
        }

        private void onBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (isEnabled)
            {
                _documentChanged = true;
            }
        }
    }
}
