/*
 * Paint widens the right padding so the base header content moves left, then draws the filter
 * button in the freed space; GetPreferredSize adds the same width so autosizing leaves room for
 * it. The grid forwards header clicks to onHeaderMouseClick, which hit-tests the button and opens
 * a menu built from the grid's filter contents. Choosing an item goes through setFilter, which
 * stores the choice in the column's Tag, repaints the header and notifies the grid; Paint reads
 * that Tag to highlight the button.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace AppBase
{
    /// <summary>
    /// Column header with a filter button (a down triangle) at its right; it is highlighted while
    /// the column is filtered. A click on it lists "(all)" and the column's values (asked through
    /// VirtualDataGridView.GetFilterContents); choosing one sets or clears the filter of the
    /// FilteredTextBoxColumn and raises VirtualDataGridView.FilterUpdate.
    /// </summary>
    public class FilteredHeaderCell : DataGridViewColumnHeaderCell
    {
        private const string AllText = "(all)";
        private const int GlyphSize = 12;
        // kept out of the 4 pixel column resize zone at the right edge
        private const int GlyphMargin = 6;

        private FilteredTextBoxColumn FilteredColumn
        {
            get { return OwningColumn as FilteredTextBoxColumn; }
        }

        /// <summary>
        /// For a cell at x 0 that is 100 wide and 24 high, the button is 12 by 12 at x 82 (100 - 6
        /// - 12) and y 6 ((24 - 12) / 2); Paint and onHeaderMouseClick both use this, so drawing
        /// and hit-testing agree.
        /// </summary>
        private static Rectangle glyphBounds(Rectangle cellBounds)
        {
            return new Rectangle(cellBounds.Right - GlyphMargin - GlyphSize, cellBounds.Top + (cellBounds.Height - GlyphSize) / 2, GlyphSize, GlyphSize);
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            DataGridViewCellStyle style = new DataGridViewCellStyle(cellStyle);
            // 18 extra pixels (6 + 12) of right padding keep the base-painted content clear of the
            // button.
            style.Padding = new Padding(style.Padding.Left, style.Padding.Top, style.Padding.Right + GlyphMargin + GlyphSize, style.Padding.Bottom);
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue, errorText, style, advancedBorderStyle, paintParts);
            // Only a FilteredTextBoxColumn header gets a button, and only when the foreground is
            // painted.
            if (FilteredColumn == null || (paintParts & DataGridViewPaintParts.ContentForeground) == 0)
            {
                return;
            }
            Rectangle glyph = glyphBounds(cellBounds);
            bool filtered = FilteredColumn.Tag != null;
            using (Brush back = new SolidBrush(filtered ? SystemColors.Highlight : cellStyle.BackColor))
            using (Brush fore = new SolidBrush(filtered ? SystemColors.HighlightText : cellStyle.ForeColor))
            {
                graphics.FillRectangle(back, glyph);
                // Down triangle: a top edge 2 pixels inside each side, 4 below the top, and the
                // apex at the centre, 3 above the bottom.
                graphics.FillPolygon(fore, new Point[]
                {
                    new Point(glyph.Left + 2, glyph.Top + 4),
                    new Point(glyph.Right - 2, glyph.Top + 4),
                    new Point(glyph.Left + GlyphSize / 2, glyph.Bottom - 3)
                });
            }
        }

        protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
        {
            Size size = base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);
            // Matches the padding added in Paint.
            size.Width += GlyphMargin + GlyphSize;
            return size;
        }

        /// <summary>
        /// Called by VirtualDataGridView for a click on this header (Mono does not pass header
        /// clicks to the cell); e.Location is relative to the cell.
        /// </summary>
        internal void onHeaderMouseClick(DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || DataGridView == null || FilteredColumn == null)
            {
                return;
            }
            Rectangle cell = DataGridView.GetCellDisplayRectangle(ColumnIndex, -1, false);
            // The button is computed on a rectangle at the origin because e.Location is
            // cell-relative; the display rectangle only places the menu.
            Rectangle glyph = glyphBounds(new Rectangle(Point.Empty, cell.Size));
            if (glyph.Contains(e.Location))
            {
                showFilterMenu(new Point(cell.Left + glyph.Left, cell.Bottom));
            }
        }

        private void showFilterMenu(Point location)
        {
            VirtualDataGridView grid = DataGridView as VirtualDataGridView;
            FilteredTextBoxColumn column = FilteredColumn;
            // FilteredColumn was already checked non-null by onHeaderMouseClick.
            if (grid == null)
            {
                return;
            }
            FilterContentEventArgs contents = new FilterContentEventArgs(ColumnIndex);
            grid.onGetFilterContents(contents);

            ContextMenuStrip menu = new ContextMenuStrip();
            ToolStripMenuItem allItem = new ToolStripMenuItem(AllText);
            allItem.Checked = column.Tag == null;
            allItem.Click += delegate { setFilter(grid, column, null); };
            menu.Items.Add(allItem);
            // Different keys may map to the same text; each text is listed once, in key order at
            // its first occurrence.
            HashSet<string> added = new HashSet<string>();
            foreach (string text in contents.FilterContents.Values)
            {
                if (!added.Add(text))
                {
                    continue;
                }
                ToolStripMenuItem item = new ToolStripMenuItem(text);
                // Checked only when Tag is a string with the same text.
                item.Checked = text.Equals(column.Tag);
                item.Click += delegate { setFilter(grid, column, text); };
                menu.Items.Add(item);
            }
            // Dispose is posted so it runs after the Closed event has returned.
            menu.Closed += delegate { grid.BeginInvoke(new MethodInvoker(menu.Dispose)); };
            menu.Show(grid, location);
        }

        private static void setFilter(VirtualDataGridView grid, FilteredTextBoxColumn column, string text)
        {
            // null (the "(all)" item) clears the filter; a string makes isFiltered true for any
            // other text.
            column.Tag = text;
            grid.InvalidateCell(column.HeaderCell);
            grid.onFilterUpdate();
        }
    }
}
