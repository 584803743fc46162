using System;
using System.Windows.Forms;

namespace AppBase
{
    /// <summary>
    /// Text column with a filter in its header (FilteredHeaderCell). While a filter is chosen, Tag
    /// holds the chosen text, otherwise null. The preferred width comes from PreferredWidthNeeded,
    /// because in virtual mode the grid has no cell values to measure.
    /// </summary>
    public class FilteredTextBoxColumn : DataGridViewTextBoxColumn
    {
        public class DataGridViewPreferredWidthArgs : EventArgs
        {
            public DataGridViewPreferredWidthArgs(DataGridViewAutoSizeColumnMode mode, int columnIndex, int width)
            {
                Mode = mode;
                ColumnIndex = columnIndex;
                Width = width;
            }

            public DataGridViewAutoSizeColumnMode Mode { get; private set; }

            public int ColumnIndex { get; private set; }

            /// <summary>
            /// The preferred width; starts with the grid's own measure.
            /// </summary>
            public int Width { get; set; }
        }

        public event EventHandler<DataGridViewPreferredWidthArgs> PreferredWidthNeeded;

        public FilteredTextBoxColumn()
        {
            // Set here, not through DefaultHeaderCellType: Mono creates the header cell with the
            // column.
            HeaderCell = new FilteredHeaderCell();
        }

        /// <summary>
        /// True when a filter is chosen and text is not the chosen value.
        /// </summary>
        public bool isFiltered(string text)
        {
            return Tag != null && !string.Equals(text, Tag as string, StringComparison.Ordinal);
        }

        public override int GetPreferredWidth(DataGridViewAutoSizeColumnMode autoSizeColumnMode, bool fixedHeight)
        {
            DataGridViewPreferredWidthArgs args = new DataGridViewPreferredWidthArgs(autoSizeColumnMode, Index, base.GetPreferredWidth(autoSizeColumnMode, fixedHeight));
            PreferredWidthNeeded?.Invoke(this, args);
            int width = args.Width;
            // the modes that include the header have the ColumnHeader bit
            if ((autoSizeColumnMode & DataGridViewAutoSizeColumnMode.ColumnHeader) != 0 && DataGridView != null && DataGridView.ColumnHeadersVisible)
            {
                width = Math.Max(width, HeaderCell.PreferredSize.Width);
            }
            return width;
        }
    }
}
