/*
 * Writes table rows to a semicolon-separated text file, quoting any value that contains a
 * separator, quote or line break. The constructor replaces any existing file, opens a writer and,
 * when asked, writes a line of column names and then calls the base class's exportMetaInfo. After
 * that, each call to write adds one line, and Dispose flushes and closes the writer.
 */
using System;
using System.IO;
using core.project;
using core.util;
using core.presentation;

namespace core.recording
{
    public class TableExporterCSV : TableExporter
    {
        private static readonly char[] CharactersToQuote = { ';', '"', '\r', '\n' };

        private System.IO.StreamWriter _writer;

        public TableExporterCSV(string outputFilePath, bool includeHeader)
        {
            File.Delete(outputFilePath);
            this._writer = new StreamWriter(outputFilePath);
            if (!includeHeader)
            {
                return;
            }
            foreach (TableExporter.Column column in this._columns)
            {
                this._writer.Write(column.name);
                // Every name, including the last, is followed by ';', so each line ends with a
                // trailing separator.
                this._writer.Write(';');
            }
            this._writer.WriteLine();
            base.exportMetaInfo();
        }

        protected override void Dispose(bool disposing)
        {
            // Further calls do nothing once _disposed is set.
            if (this._disposed) return;

            if (disposing)
            {
                this._writer.Flush();
                this._writer.Close();
            }
            this._writer = null;

            this._disposed = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void write(Row row)
        {
            core.util.Assert.assert(row.Count == this._columns.Count, "#TableExporterCSV.write(TableExporter.Row)@174", "Number of columns and given row size mismatch!", "Row columns in recorder change while writing. (recording.TableExporterCSV.write)", 57);
            for (int i = 0; i < row.Count; i++)
            {
                this._writer.Write(this.escape(this._columns[i].format(row[i])));
                this._writer.Write(';');
            }
            this._writer.WriteLine();
        }

        private string escape(string text)
        {
            if (text.IndexOfAny(CharactersToQuote) < 0)
            {
                return text;
            }
            // Embedded quotes are doubled inside the surrounding quotes, so a"b becomes "a""b".
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
