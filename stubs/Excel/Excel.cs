/*
 * Stand-in for Excel's interop assembly, for machines without Excel (a host program that is not
 * rebuilt here). It holds only the members Form1 calls and keeps each sheet's cells in memory.
 * As no Excel window can be looked at, every time a sheet's cells are set the sheet is written as
 * comma-separated rows to "<sheet name>.csv" in the current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class ApplicationClass
    {
        public bool Visible { get; set; }
        public int SheetsInNewWorkbook { get; set; }
        public Workbooks Workbooks { get; private set; }

        public ApplicationClass()
        {
            SheetsInNewWorkbook = 1;
            Workbooks = new Workbooks(this);
        }
    }

    public class Workbooks
    {
        private readonly ApplicationClass application;

        internal Workbooks(ApplicationClass application)
        {
            this.application = application;
        }

        /// <summary>
        /// Makes a workbook of SheetsInNewWorkbook sheets named Sheet1, Sheet2 and so on.
        /// </summary>
        public Workbook Add(object template)
        {
            return new Workbook(application.SheetsInNewWorkbook);
        }
    }

    public class Workbook
    {
        public Sheets Worksheets { get; private set; }

        internal Workbook(int count)
        {
            Worksheets = new Sheets();
            for (int i = 1; i <= count; i++)
                Worksheets.Items.Add(new Worksheet("Sheet" + i));
        }
    }

    public class Sheets
    {
        internal readonly List<Worksheet> Items = new List<Worksheet>();

        /// <summary>
        /// Sheets are numbered from 1.
        /// </summary>
        public object this[object index]
        {
            get { return Items[(int)index - 1]; }
        }
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, object> Cells = new Dictionary<Tuple<int, int>, object>();

        public string Name { get; set; }

        internal Worksheet(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Takes two A1-style corners, such as "A1" and "B8".
        /// </summary>
        public Range get_Range(object cell1, object cell2)
        {
            int row1, column1, row2, column2;
            ParseCell((string)cell1, out row1, out column1);
            ParseCell((string)cell2, out row2, out column2);
            return new Range(this, Math.Min(row1, row2), Math.Min(column1, column2),
                Math.Abs(row2 - row1) + 1, Math.Abs(column2 - column1) + 1);
        }

        private static void ParseCell(string cell, out int row, out int column)
        {
            string letters = new string(cell.TakeWhile(char.IsLetter).ToArray()).ToUpperInvariant();
            column = letters.Aggregate(0, (sum, letter) => sum * 26 + letter - 'A' + 1);
            row = int.Parse(cell.Substring(letters.Length));
        }

        /// <summary>
        /// Writes the used rows and columns, from A1, to "<Name>.csv".
        /// </summary>
        internal void Save()
        {
            int rows = Cells.Keys.Max(key => key.Item1);
            int columns = Cells.Keys.Max(key => key.Item2);
            using (StreamWriter writer = new StreamWriter(Name + ".csv"))
            {
                for (int row = 1; row <= rows; row++)
                {
                    string[] fields = new string[columns];
                    for (int column = 1; column <= columns; column++)
                    {
                        object value;
                        Cells.TryGetValue(Tuple.Create(row, column), out value);
                        string text = Convert.ToString(value);
                        fields[column - 1] = text.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
                    }
                    writer.WriteLine(string.Join(",", fields));
                }
            }
        }
    }

    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int row, column, rows, columns;

        internal Range(Worksheet sheet, int row, int column, int rows, int columns)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
            this.rows = rows;
            this.columns = columns;
        }

        public object NumberFormatLocal { get; set; }

        /// <summary>
        /// Keeps the top-left corner.
        /// </summary>
        public Range get_Resize(object rowSize, object columnSize)
        {
            return new Range(sheet, row, column, (int)rowSize, (int)columnSize);
        }

        /// <summary>
        /// Fills the range's cells from the top-left part of a 2-D array, which may be larger
        /// than the range, then writes the sheet out.
        /// </summary>
        public object Value2
        {
            set
            {
                object[,] values = (object[,])value;
                for (int i = 0; i < Math.Min(rows, values.GetLength(0)); i++)
                    for (int j = 0; j < Math.Min(columns, values.GetLength(1)); j++)
                        sheet.Cells[Tuple.Create(row + i, column + j)] = values[i, j];
                sheet.Save();
            }
        }

        public Range EntireColumn
        {
            get { return new Range(sheet, 1, column, 1048576, columns); }
        }

        /// <summary>
        /// Column widths have no place in a .csv file, so there is nothing to fit.
        /// </summary>
        public object AutoFit()
        {
            return null;
        }
    }
}
