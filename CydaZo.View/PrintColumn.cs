/*
 * A column sized for printing. The header, its dash underline and every cell are padded with
 * spaces to Width plus Margin.
 */
using System;

namespace CydaZo.View
{
    internal class PrintColumn<T>
    {
        /// <summary>
        /// Spaces left after the widest cell.
        /// </summary>
        public int Margin { get; set; } = 2;

        public PrintColumn(string header, Func<T, string> columnSelector, int width)
        {
            Header = header;
            ColumnSelector = columnSelector;
            Width = width;
        }

        public string Header { get; }
        public Func<T, string> ColumnSelector { get; }
        public int Width { get; }

        public string Format(T row)
            => ColumnSelector(row).PadRight(Width + Margin);

        public string PrintHeader()
            => Header.PadRight(Width + Margin);

        /// <summary>
        /// The dashes match the header's length, not the column width. A 9-character header in a
        /// width-10 column gives 9 dashes and 3 spaces.
        /// </summary>
        public string PrintHeaderSeparator()
            => new string('-', Header.Length).PadRight(Width + Margin);
    }
}
