/*
 * Serializes WPF FlowDocuments to RTF bytes and rebuilds them from those bytes. It clones a
 * document through the XamlPackage format and compares two documents either by their RTF bytes or
 * by their plain text. isByteEqual relies on toByteArray, so the two comparisons differ in whether
 * formatting counts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.IO;
using System.IO.Packaging;
using System.Runtime.CompilerServices;

namespace core.util
{
    public static class FlowDocumentExtension
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] toByteArray(this FlowDocument document)
        {
            byte[] output = null;

            using (var stream = new MemoryStream())
            { 
                // The range spans the whole document, so all content is written as a single RTF
                // stream.
                var range = new TextRange(document.ContentStart, document.ContentEnd);
                Assert.assert(range.CanSave(DataFormats.Rtf));
                range.Save(stream, DataFormats.Rtf);
                output = stream.ToArray();
            }

            Assert.assert(output != null);

            return output;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FlowDocument documentFromByteArray(byte[] documentBuffer)
        {
            var toreturn = new FlowDocument();
            using (var stream = new MemoryStream(documentBuffer))
            {

                // The new document is empty, so this range covers it entirely and Load fills it
                // with the parsed RTF.
                var range = new TextRange(toreturn.ContentStart, toreturn.ContentEnd);
                Assert.assert(range.CanLoad(DataFormats.Rtf));
                range.Load(stream, DataFormats.Rtf);

            }
            return toreturn;
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FlowDocument clone(this FlowDocument input)
        {
            FlowDocument toreturn = new FlowDocument();
            // Font family and size are set on the document object itself, separately from the
            // range content that is saved and loaded below.
            toreturn.FontFamily  = input.FontFamily;
            toreturn.FontSize = input.FontSize;
            using (var stream = new MemoryStream())
            {

                var inputRange  = new TextRange(input.ContentStart, input.ContentEnd);
                var outputRange = new TextRange(toreturn.ContentStart, toreturn.ContentEnd);

                Assert.assert(inputRange.CanSave(DataFormats.XamlPackage));
                Assert.assert(outputRange.CanLoad(DataFormats.XamlPackage));
                inputRange.Save(stream, DataFormats.XamlPackage);
                outputRange.Load(stream, DataFormats.XamlPackage);
            }

            return toreturn;
        }

        /// <summary>
        /// Formatting differences make the documents unequal even when the text matches. The length
        /// check rejects arrays of different lengths before the element-by-element comparison.
        /// </summary>
        public static bool isByteEqual(this FlowDocument a, FlowDocument b)
        {

            byte[] a_bytes = a.toByteArray();
            byte[] b_bytes = b.toByteArray();

            if (   a_bytes.Length == b_bytes.Length
                && a_bytes.SequenceEqual(b_bytes))
                return true;

            return false;
        }

     
        /// <summary>
        /// Only the plain text is compared, ordinally, so formatting is ignored.
        /// </summary>
        public static bool isTextEqual(this FlowDocument a, FlowDocument b)
        {

            var inputRangeA = new TextRange(a.ContentStart, a.ContentEnd);
            var inputRangeB = new TextRange(b.ContentStart, b.ContentEnd);
            return inputRangeA.Text.Equals(inputRangeB.Text);
        }
    
    }
}
