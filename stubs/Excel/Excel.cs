// Stand-in for Microsoft.Office.Interop.Excel: Excel (a host program) is not on these machines and
// the interop package is not served here. It keeps the cell values and font colours it is given,
// and SaveAs writes the cells as text, one row a line, values separated by tabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        /// <summary>
        /// Only kept here; Excel's Visible shows or hides its window.
        /// </summary>
        public bool Visible { get; set; }

        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks { get; }

        public object ActiveSheet { get; internal set; }

        /// <summary>
        /// Does nothing in this stub; Excel's Quit closes the application.
        /// </summary>
        public void Quit() { }
    }

    public class Workbooks
    {
        private readonly Application application;

        internal Workbooks(Application application) { this.application = application; }

        /// <summary>
        /// Returns a new sheet and makes it the active sheet, where Excel's Workbooks.Add returns a
        /// new Workbook.
        /// </summary>
        public _Worksheet Add()
        {
            _Worksheet sheet = new _Worksheet();
            application.ActiveSheet = sheet;
            return sheet;
        }

        /// <summary>Opens a file that SaveAs wrote.</summary>
        public _Worksheet Open(string fileName)
        {
            _Worksheet sheet = Add();
            string[] lines = File.ReadAllLines(fileName);
            for (int row = 0; row < lines.Length; row++)
            {
                string[] values = lines[row].Split('\t');
                for (int column = 0; column < values.Length; column++)
                {
                    if (values[column].Length > 0) sheet.Values[Tuple.Create(row + 1, column + 1)] = values[column];
                }
            }
            return sheet;
        }
    }

    public class _Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();
        internal readonly Dictionary<Tuple<int, int>, object> Colors = new Dictionary<Tuple<int, int>, object>();

        public _Worksheet()
        {
            Cells = new Range(this, Range.Kind.Cells, 1, 1, int.MaxValue, int.MaxValue);
            Columns = new Range(this, Range.Kind.Columns, 1, 1, int.MaxValue, int.MaxValue);
            Range = new Range(this, Range.Kind.Corners, 1, 1, int.MaxValue, int.MaxValue);
        }

        public Range Cells { get; }

        public Range Columns { get; }

        public Range Range { get; }

        public void SaveAs(string fileName)
        {
            int rows = Values.Keys.Select(k => k.Item1).DefaultIfEmpty(0).Max();
            int columns = Values.Keys.Select(k => k.Item2).DefaultIfEmpty(0).Max();
            File.WriteAllLines(fileName, Enumerable.Range(1, rows).Select(row => string.Join("\t",
                Enumerable.Range(1, columns).Select(column => Values.TryGetValue(Tuple.Create(row, column), out object v) ? Convert.ToString(v) : string.Empty))));
        }
    }

    /// <summary>A block of cells from (Row1, Column1) to (Row2, Column2).</summary>
    public class Range
    {
        private readonly _Worksheet sheet;
        private readonly Kind kind;
        private readonly int row1, column1, row2, column2;

        internal enum Kind { Cells, Columns, Corners, Block }

        internal Range(_Worksheet sheet, Kind kind, int row1, int column1, int row2, int column2)
        {
            this.sheet = sheet;
            this.kind = kind;
            this.row1 = row1; this.column1 = column1; this.row2 = row2; this.column2 = column2;
            Font = new Font(this);
        }

        /// <summary>Cells[row, column], Columns[column, missing] or Range[firstCell, lastCell].</summary>
        public Range this[object first, object second]
        {
            get
            {
                switch (kind)
                {
                    case Kind.Cells:
                        return new Range(sheet, Kind.Block, (int)first, (int)second, (int)first, (int)second);
                    case Kind.Columns:
                        return new Range(sheet, Kind.Block, 1, (int)first, int.MaxValue, (int)first);
                    default:
                        Range a = (Range)first, b = (Range)second;
                        return new Range(sheet, Kind.Block, Math.Min(a.row1, b.row1), Math.Min(a.column1, b.column1), Math.Max(a.row2, b.row2), Math.Max(a.column2, b.column2));
                }
            }
        }

        public Font Font { get; }

        /// <summary>Sets the block's values from a two-dimensional array, row by row.</summary>
        public object Value2
        {
            // Value2 can only be set in this stub, while Excel's Value2 can also be read.
            set
            {
                object[,] values = (object[,])value;
                for (int r = 0; r < values.GetLength(0); r++)
                {
                    for (int c = 0; c < values.GetLength(1); c++)
                    {
                        Tuple<int, int> key = Tuple.Create(row1 + r, column1 + c);
                        if (values[r, c] == null) sheet.Values.Remove(key);
                        else sheet.Values[key] = values[r, c];
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing in this stub; Excel's AutoFit resizes the columns or rows to fit their
        /// contents.
        /// </summary>
        public void AutoFit() { }

        internal void SetColor(object color)
        {
            foreach (Tuple<int, int> key in sheet.Values.Keys.Where(k => k.Item1 >= row1 && k.Item1 <= row2 && k.Item2 >= column1 && k.Item2 <= column2).ToList())
            {
                sheet.Colors[key] = color;
            }
            if (row2 != int.MaxValue)
            {
                for (int r = row1; r <= row2; r++)
                {
                    for (int c = column1; c <= column2; c++) sheet.Colors[Tuple.Create(r, c)] = color;
                }
            }
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range) { this.range = range; }

        /// <summary>
        /// Color can only be set in this stub, while Excel's Font.Color can also be read.
        /// </summary>
        public object Color { set { range.SetColor(value); } }
    }
}
