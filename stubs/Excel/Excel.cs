// STAND-IN for Microsoft.Office.Interop.Excel (a host program). A plain stand-in with only the
// members ExportXml.cs calls: the workbook keeps the cells it is given and SaveAs writes them to the
// named file as text, one line per row, the cells of a row separated by tabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131 }
    public enum XlVAlign { xlVAlignTop = -4160 }
    public enum XlFileFormat { xlWorkbookNormal = -4143 }
    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public class Application
    {
        private readonly Workbooks workbooks = new Workbooks();
        public Workbooks Workbooks { get { return workbooks; } }
        public void Quit() { }
    }

    public class Workbooks
    {
        public Workbook Add(object template) { return new Workbook(); }
    }

    public class Workbook
    {
        private readonly Sheets worksheets = new Sheets();
        public Sheets Worksheets { get { return worksheets; } }

        /// <summary>
        /// Ignores the file format and every other argument and writes sheet 1 as tab-separated
        /// text. Excel instead saves a workbook in the format given.
        /// </summary>
        public void SaveAs(object filename, object fileFormat, object password, object writeResPassword,
            object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution,
            object addToMru, object textCodepage, object textVisualLayout, object local)
        {
            Dictionary<Tuple<int, int>, object> cells = ((Worksheet)worksheets[1]).Values;
            int rows = cells.Keys.Select(k => k.Item1).DefaultIfEmpty(0).Max();
            int cols = cells.Keys.Select(k => k.Item2).DefaultIfEmpty(0).Max();
            using (StreamWriter writer = new StreamWriter(filename.ToString()))
            {
                for (int r = 1; r <= rows; r++)
                {
                    object value;
                    writer.WriteLine(string.Join("\t", Enumerable.Range(1, cols).Select(c =>
                        cells.TryGetValue(Tuple.Create(r, c), out value) ? Convert.ToString(value) : "")));
                }
            }
        }

        public void Close(object saveChanges, object filename, object routeWorkbook) { }
    }

    public class Sheets
    {
        private readonly Worksheet sheet = new Worksheet();
        /// <summary>
        /// Every index returns the same single sheet in this stub, whereas Excel indexes separate
        /// sheets.
        /// </summary>
        public object this[object index] { get { return sheet; } }
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();
        public Range Cells { get { return new Range(this, 0, 0); } }

        /// <summary>
        /// Returns cell1 alone and ignores cell2, unlike Excel, which returns the range spanning
        /// both.
        /// </summary>
        public Range get_Range(object cell1, object cell2) { return (Range)cell1; }
    }

    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int row, col;
        private readonly Font font = new Font();
        private readonly Interior interior = new Interior();

        internal Range(Worksheet sheet, int row, int col)
        {
            this.sheet = sheet;
            this.row = row;
            this.col = col;
        }

        public object this[object rowIndex, object columnIndex]
        {
            get { return new Range(sheet, Convert.ToInt32(rowIndex), Convert.ToInt32(columnIndex)); }
            set { sheet.Values[Tuple.Create(Convert.ToInt32(rowIndex), Convert.ToInt32(columnIndex))] = value; }
        }

        public object HorizontalAlignment { get; set; }
        public object VerticalAlignment { get; set; }
        public Range EntireColumn { get { return new Range(sheet, 0, col); } }
        public Font Font { get { return font; } }
        public Interior Interior { get { return interior; } }
        public object AutoFit() { return true; }
    }

    public class Font
    {
        public object Bold { get; set; }
        public object Size { get; set; }
    }

    public class Interior
    {
        public object Color { get; set; }
    }
}
