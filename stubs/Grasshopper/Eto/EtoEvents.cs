// Stand-in for Rhino's Eto UI platform, written for this project: what a user does to a window,
// for tests. Each call raises the event through the widget's callback as a real platform would, so
// the plug-in's handlers run. A button click is Eto's own Button.PerformClick().

namespace Grasshopper.Headless
{
    using System;
    using System.Linq;
    using Eto;
    using Eto.Drawing;
    using Eto.Forms;

    public static class EtoEvents
    {
        /// <summary>Calls the named method of the widget's callback (e.g. "OnClick") with the widget and args.</summary>
        public static void Raise(Widget widget, string callbackMethod, EventArgs args = null)
        {
            ((HeadlessHandler)widget.Handler).Raise(callbackMethod, args ?? EventArgs.Empty);
        }

        public static void CellClick(GridView grid, int row, int column)
        {
            Raise(grid, "OnCellClick", CellMouse(grid, row, column));
        }

        public static void CellDoubleClick(GridView grid, int row, int column)
        {
            Raise(grid, "OnCellDoubleClick", CellMouse(grid, row, column));
        }

        /// <summary>Writes value into the row's item through the column's cell binding, then raises CellEditing and CellEdited.</summary>
        public static void EditCell(GridView grid, int row, int column, object value)
        {
            GridColumn gridColumn = grid.Columns[column];
            object item = Item(grid, row);
            Raise(grid, "OnCellEditing", new GridViewCellEventArgs(gridColumn, row, column, item));
            object binding = gridColumn.DataCell.GetType().GetProperty("Binding").GetValue(gridColumn.DataCell);
            Type bindingType = binding.GetType().GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IIndirectBinding<>));
            bindingType.GetMethod("SetValue").Invoke(binding, new[] { item, value });
            Raise(grid, "OnCellEdited", new GridViewCellEventArgs(gridColumn, row, column, item));
        }

        /// <summary>Selects the rows as a user would, raising SelectionChanged/SelectedRowsChanged.</summary>
        public static void SelectRows(GridView grid, params int[] rows)
        {
            grid.SelectedRows = rows;
        }

        public static void DoubleClick(Control control)
        {
            Raise(control, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Primary, Keys.None, PointF.Empty));
        }

        public static void KeyDown(Control control, Keys key)
        {
            Raise(control, "OnKeyDown", new KeyEventArgs(key, KeyEventType.KeyDown));
        }

        public static void GotFocus(Control control)
        {
            Raise(control, "OnGotFocus");
        }

        public static void LostFocus(Control control)
        {
            Raise(control, "OnLostFocus");
        }

        /// <summary>Raised while a common dialog is shown (ShowDialog), so a test acts in it as the user.</summary>
        public static Action<CommonDialog> DialogShown;

        /// <summary>The user picks a colour in the open dialog.</summary>
        public static void PickColor(ColorDialog dialog, Color color)
        {
            dialog.Color = color;
            Raise(dialog, "OnColorChanged");
        }

        static object Item(GridView grid, int row)
        {
            return row < 0 ? null : grid.DataStore.ElementAt(row);
        }

        static GridCellMouseEventArgs CellMouse(GridView grid, int row, int column)
        {
            GridColumn gridColumn = column < 0 ? null : grid.Columns[column];
            return new GridCellMouseEventArgs(gridColumn, row, column, Item(grid, row), MouseButtons.Primary, Keys.None, PointF.Empty);
        }
    }
}
