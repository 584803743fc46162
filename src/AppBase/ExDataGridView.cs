using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace AppBase
{
    /// <summary>
    /// DataGridView whose column autosizing always asks the columns (GetPreferredWidth), and which
    /// stores column layouts in setting strings.
    /// </summary>
    public class ExDataGridView : DataGridView
    {
        private static readonly bool isMono = Type.GetType("Mono.Runtime") != null;
        private readonly Dictionary<DataGridViewColumn, int> restoredDisplayIndex = new Dictionary<DataGridViewColumn, int>();

        /// <summary>
        /// How a column is autosized when its right divider is double-clicked. NotSet keeps the
        /// grid's own behaviour.
        /// </summary>
        [DefaultValue(DataGridViewAutoSizeColumnMode.NotSet)]
        public DataGridViewAutoSizeColumnMode AutoSizeModeOnDividerClick { get; set; }

        public void BeginInit()
        {
            ((ISupportInitialize)this).BeginInit();
        }

        public void EndInit()
        {
            ((ISupportInitialize)this).EndInit();
        }

        /// <summary>
        /// Sets the column's width to the column's preferred width. Hides the base method, which
        /// under Mono measures the cells itself instead of asking the column.
        /// </summary>
        public new void AutoResizeColumn(int columnIndex, DataGridViewAutoSizeColumnMode autoSizeColumnMode)
        {
            DataGridViewColumn column = Columns[columnIndex];
            column.Width = Math.Min(65536, Math.Max(column.MinimumWidth, column.GetPreferredWidth(autoSizeColumnMode, true)));
        }

        /// <summary>
        /// AutoResizeColumn for every visible column.
        /// </summary>
        public new void AutoResizeColumns(DataGridViewAutoSizeColumnsMode autoSizeColumnsMode)
        {
            foreach (DataGridViewColumn column in Columns)
            {
                if (column.Visible)
                {
                    AutoResizeColumn(column.Index, (DataGridViewAutoSizeColumnMode)autoSizeColumnsMode);
                }
            }
        }

        protected override void OnColumnDividerDoubleClick(DataGridViewColumnDividerDoubleClickEventArgs e)
        {
            if (AutoSizeModeOnDividerClick != DataGridViewAutoSizeColumnMode.NotSet && e.Button == MouseButtons.Left && e.ColumnIndex >= 0)
            {
                e.Handled = true;
                AutoResizeColumn(e.ColumnIndex, AutoSizeModeOnDividerClick);
            }
            base.OnColumnDividerDoubleClick(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Mono autosizes a column on a divider double-click itself (same 4 pixel zone) and never
            // raises ColumnDividerDoubleClick.
            if (isMono && AutoSizeModeOnDividerClick != DataGridViewAutoSizeColumnMode.NotSet && AllowUserToResizeColumns && e.Clicks == 2 && e.Button == MouseButtons.Left)
            {
                HitTestInfo hit = HitTest(e.X, e.Y);
                if (hit.Type == DataGridViewHitTestType.ColumnHeader && hit.ColumnIndex >= 0)
                {
                    int right = GetCellDisplayRectangle(hit.ColumnIndex, -1, false).Right;
                    if (e.X >= right - 4 && e.X <= right)
                    {
                        AutoResizeColumn(hit.ColumnIndex, AutoSizeModeOnDividerClick);
                        return;
                    }
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// The column's layout as a setting string: "DisplayIndex;Width;Visible".
        /// </summary>
        public static string getColConf(DataGridViewColumn col)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", col.DisplayIndex, col.Width, col.Visible);
        }

        /// <summary>
        /// Applies a layout made by getColConf. An empty or invalid string leaves the column as it is.
        /// </summary>
        public static void setColConf(DataGridViewColumn col, string conf)
        {
            if (string.IsNullOrEmpty(conf))
            {
                return;
            }
            string[] parts = conf.Split(';');
            int displayIndex;
            int width;
            bool visible;
            if (parts.Length != 3
                || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out displayIndex)
                || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out width)
                || !bool.TryParse(parts[2], out visible)
                || displayIndex < 0
                || (col.DataGridView != null && displayIndex >= col.DataGridView.Columns.Count)
                || width < col.MinimumWidth || width > 65536)
            {
                return;
            }
            col.Width = width;
            col.Visible = visible;
            ExDataGridView grid = col.DataGridView as ExDataGridView;
            if (grid == null)
            {
                col.DisplayIndex = displayIndex;
                return;
            }
            // Setting one DisplayIndex shifts the others, so restoring them one column at a time
            // can move a column restored before. The order is therefore rebuilt from all columns
            // restored so far, each inserted at its saved index in ascending order.
            grid.restoredDisplayIndex[col] = displayIndex;
            List<DataGridViewColumn> order = grid.Columns.Cast<DataGridViewColumn>().OrderBy(column => column.DisplayIndex).ToList();
            foreach (KeyValuePair<DataGridViewColumn, int> restored in grid.restoredDisplayIndex.OrderBy(pair => pair.Value))
            {
                if (order.Remove(restored.Key))
                {
                    order.Insert(Math.Min(restored.Value, order.Count), restored.Key);
                }
            }
            for (int i = 0; i < order.Count; i++)
            {
                // Mono orders equal display indices by column index, so there each column is moved
                // behind all others (an index beyond the last one is allowed there).
                order[i].DisplayIndex = isMono ? order.Count : i;
            }
        }
    }
}
