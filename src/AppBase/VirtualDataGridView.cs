using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AppBase
{
    /// <summary>
    /// Grid for virtual mode whose rows show the entries of a list: row i shows list[i]. Its
    /// FilteredHeaderCells ask for filter values through GetFilterContents and report a changed
    /// column filter through FilterUpdate.
    /// </summary>
    public class VirtualDataGridView : ExDataGridView
    {
        /// <summary>
        /// Asks for the values a column can be filtered by.
        /// </summary>
        public event EventHandler<FilterContentEventArgs> GetFilterContents;

        /// <summary>
        /// A column filter was chosen or cleared; the rows must be rebuilt.
        /// </summary>
        public event EventHandler FilterUpdate;

        /// <summary>
        /// Makes row the only selected row and the current row, scrolled into view.
        /// </summary>
        public void selectSingleRow(int row)
        {
            if (row < 0 || row >= RowCount)
            {
                return;
            }
            ClearSelection();
            int column = currentColumnIndex();
            if (column >= 0)
            {
                CurrentCell = Rows[row].Cells[column];
            }
            Rows[row].Selected = true;
            // Mono does not scroll to a new current cell
            int first = FirstDisplayedScrollingRowIndex;
            if (row < first || row >= first + DisplayedRowCount(false))
            {
                FirstDisplayedScrollingRowIndex = row;
            }
        }

        /// <summary>
        /// The entries of list shown in the selected rows, in row order, or null when no row is
        /// selected. firstDisplayedRow gets the first displayed row, -1 when there is none.
        /// </summary>
        public T[] getSelectedEntries<T>(IList<T> list, ref int firstDisplayedRow)
        {
            firstDisplayedRow = RowCount > 0 ? FirstDisplayedScrollingRowIndex : -1;
            List<T> entries = new List<T>();
            for (int row = Rows.GetFirstRow(DataGridViewElementStates.Selected); row != -1; row = Rows.GetNextRow(row, DataGridViewElementStates.Selected))
            {
                if (row < list.Count)
                {
                    entries.Add(list[row]);
                }
            }
            return entries.Count > 0 ? entries.ToArray() : null;
        }

        /// <summary>
        /// After the rows were rebuilt from list: selects the rows that now show entries (the first
        /// of them becomes the current row) and scrolls back to firstDisplayedRow if it still
        /// exists. A null entries or a firstDisplayedRow of -1 leaves that part unchanged.
        /// </summary>
        public void setSelectedEntries<T>(T[] entries, IList<T> list, int firstDisplayedRow)
        {
            if (entries != null && entries.Length > 0)
            {
                HashSet<T> selected = new HashSet<T>(entries);
                List<int> rows = new List<int>();
                for (int row = 0; row < list.Count && row < RowCount; row++)
                {
                    if (selected.Contains(list[row]))
                    {
                        rows.Add(row);
                    }
                }
                if (rows.Count > 0)
                {
                    ClearSelection();
                    int column = currentColumnIndex();
                    if (column >= 0)
                    {
                        CurrentCell = Rows[rows[0]].Cells[column];
                    }
                    foreach (int row in rows)
                    {
                        Rows[row].Selected = true;
                    }
                }
            }
            if (firstDisplayedRow >= 0 && firstDisplayedRow < RowCount)
            {
                FirstDisplayedScrollingRowIndex = firstDisplayedRow;
            }
        }

        protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnColumnHeaderMouseClick(e);
            FilteredHeaderCell headerCell = e.ColumnIndex >= 0 ? Columns[e.ColumnIndex].HeaderCell as FilteredHeaderCell : null;
            if (headerCell != null)
            {
                headerCell.onHeaderMouseClick(e);
            }
        }

        internal void onGetFilterContents(FilterContentEventArgs e)
        {
            GetFilterContents?.Invoke(this, e);
        }

        internal void onFilterUpdate()
        {
            FilterUpdate?.Invoke(this, EventArgs.Empty);
        }

        private int currentColumnIndex()
        {
            if (CurrentCell != null)
            {
                return CurrentCell.ColumnIndex;
            }
            DataGridViewColumn column = Columns.GetFirstColumn(DataGridViewElementStates.Visible);
            return column != null ? column.Index : -1;
        }
    }
}
