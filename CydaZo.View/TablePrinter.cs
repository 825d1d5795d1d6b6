/*
 * Builds a plain-text table: a header line, a line of dashes under each header, then one line per
 * row. Column widths come from ColumnConfiguration.GetPrintColumns measured over the same rows, so
 * every cell fits its padded width.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CydaZo.View
{
    internal static class TablePrinter
    {
        /// <summary>
        /// Every line ends with a newline, including the last one, and cells keep their trailing
        /// padding.
        /// </summary>
        public static string PrintTable<TRow>(IReadOnlyList<TRow> rows, ColumnConfiguration<TRow> config)
        {
            var builder = new StringBuilder();
            var printColumns = config.GetPrintColumns(rows);

            PrintRow<TRow>(builder, printColumns, c => c.PrintHeader());
            PrintRow<TRow>(builder, printColumns, c => c.PrintHeaderSeparator());
            foreach (var row in rows)
            {
                PrintRow<TRow>(builder, printColumns, c => c.Format(row));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes one line by asking each column, in order, for its cell text.
        /// </summary>
        private static void PrintRow<TRow>(StringBuilder builder, IEnumerable<PrintColumn<TRow>> printColumns, Func<PrintColumn<TRow>, string> getCellContent)
        {
            foreach (var column in printColumns)
            {
                builder.Append(getCellContent(column));
            }
            builder.AppendLine();
        }
    }
}
