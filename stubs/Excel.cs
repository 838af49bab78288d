// Stand-in for Microsoft Excel and its interop assembly, which is a host program and not served
// here: it holds only the members that TheSys.excelcreate calls. A workbook has one sheet,
// "Sheet1"; each cell written is printed to standard output as "row,column: value".
using System;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
        public bool Visible { get; set; }
    }

    public class Workbooks
    {
        public _Workbook Add(object template)
        {
            return new _Workbook();
        }
    }

    public class _Workbook
    {
        public Sheets Sheets { get; } = new Sheets();
        public _Worksheet ActiveSheet { get { return Sheets.first; } }
    }

    public class Sheets
    {
        internal readonly _Worksheet first = new _Worksheet { Name = "Sheet1" };

        public _Worksheet this[object name]
        {
            get { return first.Name == (string)name ? first : throw new ArgumentException("No sheet " + name); }
        }
    }

    public class _Worksheet
    {
        public string Name { get; set; }
        public Range Cells { get; } = new Range();
        public Range Columns { get; } = new Range();
        public Range Rows { get; } = new Range();
        public Range Range { get { return Cells; } }
    }

    public class Range
    {
        public Font Font { get; } = new Font();
        public Interior Interior { get; } = new Interior();
        public Range Rows { get { return this; } }
        public object RowHeight { get; set; }

        // Two cell numbers address one cell; two cell names ("a1", "x1") the block between them.
        public dynamic this[object row, object column]
        {
            get { return new Range(); }
            set { Console.WriteLine("{0},{1}: {2}", row, column, value); }
        }

        public object AutoFit()
        {
            return true;
        }
    }

    public class Font
    {
        public object Color { get; set; }
        public object Bold { get; set; }
        public object Size { get; set; }
        public object Underline { get; set; }
    }

    public class Interior
    {
        public object Color { get; set; }
    }
}
