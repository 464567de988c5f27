/*
 * Builds an .xlsx workbook with one worksheet through the Open XML SDK and appends each table row
 * as a spreadsheet row. The constructor replaces any existing file and creates the package. When
 * asked, it also writes a header row of column names and calls the base class's exportMetaInfo.
 * _rowIndex holds the 1-based number of the next row, and each row written advances it.
 * _columnLengths tracks the longest text seen per column. Column widths are derived from those
 * lengths and written only in Dispose, which then saves the workbook and disposes the document.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections.Generic;

using core.project;
using core.util;

using System;
using System.IO;

namespace core.recording
{
    public class TableExporterXSLX : TableExporter
    {
        private SpreadsheetDocument _document;
        private Workbook _workbook;
        private SheetData _sheetData;
        private Columns _sheetColumns;
        private uint _rowIndex;

        /// <summary>
        /// Maps each zero-based column position to the longest text length seen so far, used to
        /// size the column.
        /// </summary>
        private Dictionary<int, int> _columnLengths;
        private static readonly int DefaultColumnLength = 10;
        private static readonly int ColumnPadding = 2;
        /// <summary>
        /// Pixel width of one digit, used in writeColumnWidths to turn character counts into Excel
        /// width units.
        /// </summary>
        private static readonly double MaxDigitWidth = 7d;

        public TableExporterXSLX(string outputFilePath, bool includeHeader) : base(System.Globalization.CultureInfo.InvariantCulture)
        {
            // Sheet rows are numbered from 1, so the first row written is row 1.
            _rowIndex = 1u;
            _columnLengths = new Dictionary<int, int>();
            // Each column starts at DefaultColumnLength, so short content still gets a minimum
            // width.
            for (int i = 0; i < _columns.Count; i++)
                _columnLengths[i] = DefaultColumnLength;
            File.Delete(outputFilePath);
            createDocument(outputFilePath);
            if (includeHeader)
            {
                writeHeader();
                base.exportMetaInfo();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                #region Calc and write column width
                // Widths are computed here because the longest length per column is known only
                // after the last row.
                writeColumnWidths();
                #endregion

                this._workbook.Save();
                this._document.Dispose();
            }

            // Clean up.
            this._sheetColumns = null;
            this._sheetData = null;
            this._workbook = null;
            this._document = null;

            _disposed = true;
        }

        private void createDocument(string outputFilePath)
        {
            this._document = SpreadsheetDocument.Create(outputFilePath, SpreadsheetDocumentType.Workbook);
            WorkbookPart workbookPart = this._document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();
            this._workbook = workbookPart.Workbook;

            WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet(new SheetData());
            this._sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            // The Columns element goes before SheetData because the worksheet schema requires cols
            // to precede sheetData; widths are added to it later in Dispose.
            this._sheetColumns = worksheetPart.Worksheet.InsertBefore(new Columns(), this._sheetData);

            // Add Sheets to the Workbook.
            Sheets sheets = this._workbook.AppendChild(new Sheets());

            // Append a new worksheet and associate it with the workbook.
            Sheet sheet = new Sheet
            {
                Id = this._document.WorkbookPart.GetIdOfPart(worksheetPart),
                SheetId = 1u,
                Name = sheetName(Path.GetFileNameWithoutExtension(outputFilePath))
            };
            // The sheet is tied to the worksheet part through the relationship Id taken from
            // GetIdOfPart.
            sheets.Append(new OpenXmlElement[]
                        {
                            sheet
                        });
            this._workbook.Save();
        }

        /// <summary> Excel refuses sheet names longer than 31 characters, with []:*?/\ or with an apostrophe at either end. </summary>
        private static string sheetName(string name)
        {
            // Splitting on each forbidden character and joining the pieces removes those
            // characters, so a[b]:c becomes abc.
            name = string.Concat(name.Split('[', ']', ':', '*', '?', '/', '\\'));
            // The name is cut to 31 characters before the apostrophes are trimmed, so an
            // apostrophe that ends up at the cut point is removed too.
            return name.Substring(0, Math.Min(name.Length, 31)).Trim('\'');
        }

        private void writeHeader()
        {
            DocumentFormat.OpenXml.Spreadsheet.Row row = new DocumentFormat.OpenXml.Spreadsheet.Row()
                              {
                                  RowIndex =
                                      _rowIndex
                              };
            for (int i = 0; i < _columns.Count; i++)
            {
                // A cell reference is the column letters followed by the row number, so the first
                // column of row 1 is A1.
                string columnIndex = computeColumnIndex(i + 1);

                Cell cell = new Cell
                {
                    CellReference = columnIndex + _rowIndex.ToString()
                };
                cell.CellValue = (new CellValue(_columns[i].name));

                // Set datatype of cell
                cell.DataType = (new EnumValue<CellValues>(CellValues.String));

                // Calc Length of entry for column width calculation
                _columnLengths[i] = Math.Max(_columnLengths[i], _columns[i].name.Length);

                row.Append(new OpenXmlElement[]
                                {
                                    cell
                                });
            }
            _sheetData.Append(new OpenXmlElement[]
                            {
                                row
                            });
            _rowIndex++;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void write(Row row)
        {
            core.util.Assert.assert(row.Count == _columns.Count, "#TableExporterXSLX.write(TableExporter.Row)", "Number of columns and given row size mismatch!", "Row columns in recorder change while writing. (recording.TableExporterXSLX.write)", 125);
            DocumentFormat.OpenXml.Spreadsheet.Row r = new DocumentFormat.OpenXml.Spreadsheet.Row
            {
                RowIndex = _rowIndex
            };

            for (int i = 0; i < _columns.Count; i++)
            {
                string columnIndex = computeColumnIndex(i + 1);

                // A null value becomes empty text and therefore gets no CellValue below.
                string cellValue = row[i] != null ? _columns[i].format(row[i]) : "";

                Cell c = new Cell
                {
                    CellReference = columnIndex + _rowIndex.ToString()
                };
                // Without a CellValue the cell stays blank but still carries the column's data
                // type.
                if (cellValue.Length != 0) // an empty value is no number
                    c.CellValue = new CellValue(cellValue);
                c.DataType = _columns[i].getDataType();

                // Calc Length of entry for column width calculation
                _columnLengths[i] = Math.Max(_columnLengths[i], cellValue.Length);

                r.Append(new OpenXmlElement[]{c});
            }

            _sheetData.Append(new OpenXmlElement[]{r});
            _rowIndex++;
        }

        private static char columnLetter(int col)
        {
            // Maps 1..26 to A..Z; for col 28, (28-1) % 26 = 1 gives 'B'.
            return (char)('A' + (col - 1) % 26);
        }

        private static int nextColumnNumber(int col)
        {
            // Drops the last letter in bijective base 26; for col 28, (28-1) / 26 = 1 leaves
            // column 1, 'A'.
            return (col - 1) / 26;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string computeColumnIndex(int col)
        {
            core.util.Assert.assert(0 < col, "#TableExporterXSLX.computeColumnIndex(int)", "Invalid column number!", "Column numbers start at 1. (recording.TableExporterXSLX.computeColumnIndex)", 152);
            // Letters are built from the right: 28 gives 'B' then 'A', so AB; 702 gives 'Z' (701 %
            // 26 = 25), then 26 gives 'Z' again, so ZZ.
            string columnIndex = columnLetter(col).ToString();
            col = nextColumnNumber(col);
            while (col != 0)
            {
                columnIndex = columnLetter(col).ToString() + columnIndex;
                col = nextColumnNumber(col);
            }
            return columnIndex;
        }

        private void writeColumnWidths()
        {
            foreach ((int j, int con) in _columnLengths)
            {
                // Applies truncate(((chars * digitWidth + 5) / digitWidth) * 256) / 256 with two
                // characters of padding; the default length 10 gives truncate(89 / 7 * 256) / 256
                // = 12.7109375.
                double width = Math.Truncate(((con + ColumnPadding) * MaxDigitWidth + 5d) / MaxDigitWidth * 256d) / 256d;
                Columns cols = _sheetColumns;
                DocumentFormat.OpenXml.Spreadsheet.Column col = new DocumentFormat.OpenXml.Spreadsheet.Column
                {
                    Min = (uint)(j + 1),
                    Max = (uint)(j + 1),
                    Width = width,
                    CustomWidth = true,
                    BestFit = true
                };
                cols.AppendChild<DocumentFormat.OpenXml.Spreadsheet.Column>(col);
            }
        }
    }
}
