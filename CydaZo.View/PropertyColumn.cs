/*
 * Pairs a column header with the function that gives a row's cell text. It has no width until
 * ColumnConfiguration turns it into a PrintColumn.
 */
using System;

namespace CydaZo.View
{
    internal class PropertyColumn<T>
    {
        public PropertyColumn(string header, Func<T, string> columnSelector)
        {
            Header = header;
            ColumnSelector = columnSelector;
        }

        public string Header { get; }
        public Func<T, string> ColumnSelector { get; }
    }
}
