/*
 * Holds the ordered table columns, each one a header plus a function that gives a row's cell text.
 * Implementing IEnumerable alongside Add lets callers fill it with collection-initializer syntax.
 * GetPrintColumns then sizes each column against the actual rows for TablePrinter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CydaZo.View
{
    internal class ColumnConfiguration<T> : IEnumerable<PropertyColumn<T>>
    {
        public void Add(string header, Func<T, string> columnSelector)
            => columns.Add(new PropertyColumn<T>(header, columnSelector));

        /// <summary>
        /// Non-string cell values are turned into text with ToString.
        /// </summary>
        public void Add<TColumn>(string header, Func<T, TColumn> columnSelector)
            => columns.Add(new PropertyColumn<T>(header, r => columnSelector(r).ToString()));

        public IEnumerable<string> GetHeaders() => columns.Select(c => c.Header);

        /// <summary>
        /// Each width is the larger of the header length and the longest cell, with null cells
        /// counted as 0. For example, a 9-character header over cells of 10 and 4 characters gives
        /// width 10. rows must hold at least one row, because Max over an empty sequence throws.
        /// </summary>
        public IReadOnlyList<PrintColumn<T>> GetPrintColumns(IEnumerable<T> rows)
            => columns
            .Select(c => new PrintColumn<T>(c.Header, c.ColumnSelector, Math.Max(c.Header.Length, rows.Max(row => c.ColumnSelector(row)?.Length ?? 0))))
            .ToArray();

        public IEnumerator<PropertyColumn<T>> GetEnumerator() => columns.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private readonly List<PropertyColumn<T>> columns = new List<PropertyColumn<T>>();
    }
}
