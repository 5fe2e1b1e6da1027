// Stand-in of the application framework's web controls (Welririx.UI.Web.Controls): each keeps
// the value that the applets read and set, and shows it as text for the console host.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    public class Page : System.Web.UI.Page
    {
        public string HeaderTitle { get; set; }
    }

    /// <summary>A control of a view: DataField binds it to "componentId.Property"; Command names
    /// the applet method that a change of its value runs.</summary>
    public class ViewControl : System.Web.UI.Control
    {
        public string DataField { get; set; }
        public string Command { get; set; }
        internal virtual object Value { get; set; }
        internal virtual string Show() => null;
    }

    public class EditBox : ViewControl
    {
        public string Text { get; set; } = "";
        /// <summary>Integer or Date make the value an int or a DateTime; empty gives null.</summary>
        public string DataType { get; set; }

        internal override object Value
        {
            get
            {
                if (DataType == null) return Text;
                if (Text == "") return null;
                if (DataType == "Integer") return int.Parse(Text);
                return DateTime.Parse(Text, CultureInfo.InvariantCulture);
            }
            set => Text = value is DateTime date ? date.ToString("yyyy-MM-dd") : Convert.ToString(value);
        }

        internal override string Show() => ID + " = " + Text;
    }

    public class DropDownItem : System.Web.UI.Control
    {
        public DropDownItem() { }

        public DropDownItem(string text, string value, string image)
        {
            Text = text;
            Value = value;
            Image = image;
        }

        public string Text { get; set; }
        public string Value { get; set; }
        public string Image { get; set; }
    }

    /// <summary>Its value is the chosen item's, the first item's when none is chosen.</summary>
    public class DropDownBox : ViewControl
    {
        public List<DropDownItem> Items { get; } = new List<DropDownItem>();
        string selected;

        internal override object Value
        {
            get => (Items.FirstOrDefault(i => i.Value == selected) ?? Items.FirstOrDefault())?.Value;
            set => selected = Convert.ToString(value);
        }

        internal override string Show() => ID + " = " + Value + "   (" + string.Join(", ", Items.Select(i => i.Value)) + ")";
    }

    public class Grid : ViewControl
    {
        public GridState State { get; set; } = new GridState();

        internal override object Value
        {
            get => State;
            set => State = (GridState)value;
        }

        internal override string Show()
        {
            var lines = new List<string> { ID + ": " + string.Join(" | ", State.Data.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) };
            var rows = State.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                string mark = State.SelectedRows.Any(r => r.Row == rows[i].Row) ? "*" : " ";
                lines.Add(mark + " " + (i + 1) + ". " + string.Join(" | ", rows[i].Row.ItemArray));
            }
            return string.Join(Environment.NewLine, lines);
        }
    }

    public class GridColumn
    {
        public GridColumn(string name, string caption, string format)
        {
            Name = name;
            Caption = caption;
            Format = format;
        }

        public string Name { get; }
        public string Caption { get; }
        public string Format { get; }
        public bool HideAlways { get; set; }
        public Unit Width { get; set; }
        public bool Visible { get; set; } = true;
    }

    /// <summary>A grid's columns and rows, and what the user selected, edited and deleted.</summary>
    public class GridState
    {
        string keyColumn;

        public DataTable Data { get; private set; } = new DataTable();
        public List<GridColumn> Columns { get; } = new List<GridColumn>();
        public string SortColumn { get; private set; }
        public bool CanEdit { get; set; }
        public List<GridRow> SelectedRows { get; } = new List<GridRow>();
        public List<GridRow> UpdatedRows { get; } = new List<GridRow>();
        /// <summary>Keys of the rows deleted since the last event; past the end it gives null.</summary>
        public KeyList DeletedKeys { get; } = new KeyList();
        public List<GridRow> Rows => Data.Rows.Cast<DataRow>().Select(r => new GridRow(r)).ToList();

        public void ClearColumns() => Columns.Clear();
        public void AddColumn(GridColumn column) => Columns.Add(column);
        public void Sort(GridColumn column) => SortColumn = column.Name;
        public void SetKeyColumn(GridColumn column) => keyColumn = column.Name;

        public void ClearData() => AddData(new DataTable());

        public void AddData(DataTable table)
        {
            if (SortColumn != null && table.Columns.Contains(SortColumn))
            {
                table.DefaultView.Sort = SortColumn;
                table = table.DefaultView.ToTable();
            }
            Data = table;
            SelectedRows.Clear();
            ClearChanges();
        }

        public void SelectRowByKey(object key, bool select)
        {
            SelectedRows.RemoveAll(r => Equals(KeyOf(r), Convert.ToString(key)));
            if (select) SelectedRows.AddRange(Rows.Where(r => Equals(KeyOf(r), Convert.ToString(key))));
        }

        internal string KeyOf(GridRow row) => keyColumn == null ? null : Convert.ToString(row.Row[keyColumn]);

        internal void ClearChanges()
        {
            UpdatedRows.Clear();
            DeletedKeys.Clear();
        }

        public class GridRow
        {
            internal GridRow(DataRow row)
            {
                Row = row;
            }

            internal DataRow Row { get; }
            public CellList Cells => new CellList(Row);
        }

        public class CellList
        {
            readonly DataRow row;
            internal CellList(DataRow row) { this.row = row; }
            public GridCell this[string column] => new GridCell(row, column);
        }

        public class GridCell
        {
            readonly DataRow row;
            readonly string column;

            internal GridCell(DataRow row, string column)
            {
                this.row = row;
                this.column = column;
            }

            public object Value
            {
                get => row[column];
                set => row[column] = Convert.ChangeType(value, row.Table.Columns[column].DataType, CultureInfo.InvariantCulture);
            }
        }

        public class KeyList : List<object>
        {
            public new object this[int index] => index < Count ? base[index] : null;
        }
    }

    public class TreeNodeWeb
    {
        public string DisplayText { get; set; }
        public string NodeId { get; set; }
        public bool MightHaveChildren { get; set; }
        public List<TreeNodeWeb> Children { get; } = new List<TreeNodeWeb>();
    }

    public class TreeSelectionState
    {
        public string ActionNodeId { get; set; }
    }

    /// <summary>Setting its value clicks the node of that ID.</summary>
    public class Tree : ViewControl
    {
        public TreeNodeWeb RootNode { get; } = new TreeNodeWeb();
        public TreeSelectionState Selection { get; } = new TreeSelectionState();

        internal override object Value
        {
            get => Selection;
            set => Selection.ActionNodeId = Convert.ToString(value);
        }

        internal override string Show() => ID + ":" + string.Concat(RootNode.Children.Select(n =>
            Environment.NewLine + (n.NodeId == Selection.ActionNodeId ? "> " : "  ") + n.NodeId + " " + n.DisplayText));
    }

    public class Button : ViewControl { }
    public class MenuCommand : ViewControl { }
    public class GroupBox : ViewControl { }
    public class Label : ViewControl { public string Text { get; set; } }
    public class TextTemplate : ViewControl { }
    public class NavigationBar : ViewControl { }
    public class Splitter : ViewControl { }
    public class SearchGridLayout : ViewControl { }
}
