// This is a stand-in for the third-party Xceed Grid for .NET component (no registry serves it),
// written from the update view's calls only. It holds just the members UpdateProcessView uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Xceed.Grid.Editors;
using Xceed.Grid.Viewers;

namespace Xceed.Grid
{
   /// <summary>A column of a grid.</summary>
   public class Column
   {
      private int _width = 100;
      private HorizontalAlignment _alignment;

      /// <summary>Creates a column.</summary>
      /// <param name="name">The name, shown by a visible <see cref="ColumnManagerRow"/>.</param>
      /// <param name="type">The type of the values in the column; not used.</param>
      public Column(string name, Type type)
      {
         Name = name;
      }

      /// <summary>Kept as set; columns never scroll sideways here.</summary>
      public bool Fixed { get; set; }

      /// <summary>Where the text sits in the column's cells.</summary>
      public HorizontalAlignment HorizontalAlignment
      {
         get { return _alignment; }
         set { _alignment = value; Grid?.LayoutRows(); }
      }

      /// <summary>The width in pixels (100 at first). Columns lie left to right at their widths.</summary>
      public int Width
      {
         get { return _width; }
         set { _width = Math.Max(0, value); Grid?.LayoutRows(); }
      }

      internal string Name { get; private set; }

      internal GridControl Grid { get; set; }
   }

   /// <summary>The columns of a grid, left to right.</summary>
   public class ColumnCollection
   {
      private readonly List<Column> _columns = new List<Column>();
      private readonly GridControl _grid;

      internal ColumnCollection(GridControl grid) { _grid = grid; }

      /// <summary>The number of columns.</summary>
      public int Count => _columns.Count;

      /// <summary>The column at an index.</summary>
      public Column this[int index] => _columns[index];

      /// <summary>Adds a column at the right; every data row gets an empty cell for it.</summary>
      /// <param name="column">A column of no grid yet.</param>
      public void Add(Column column)
      {
         if (column == null)
         {
            throw new ArgumentNullException("column");
         }
         if (column.Grid != null)
         {
            throw new InvalidOperationException("The column already belongs to a grid.");
         }
         column.Grid = _grid;
         _columns.Add(column);
         _grid.DataRows.Items.ForEach(row => row.Cells.Items.Add(new Cell(row)));
         _grid.LayoutRows();
      }
   }

   /// <summary>A row of cells in a grid; also used as the grid's template for new rows.</summary>
   public class DataRow : ISupportInitialize
   {
      /// <summary>Creates a row that belongs to no grid and has no cells (a template).</summary>
      public DataRow() { }

      /// <summary>The cells, one per column of the grid.</summary>
      public CellCollection Cells { get; } = new CellCollection();

      /// <summary>Kept as set; cells are never edited in place.</summary>
      public bool ReadOnly { get; set; }

      /// <summary>The colors of the row under the mouse; kept as set.</summary>
      public VisualStyle HotVisualStyle { get; } = new VisualStyle();

      /// <summary>The height of the row in pixels: 22, or more when the grid's font is large.</summary>
      public int Height => Grid != null ? Grid.RowHeight : 22;

      /// <summary>The position of the row in its grid's <see cref="GridControl.DataRows"/>, or -1 if it is in none.</summary>
      public int Index => Grid != null ? Grid.DataRows.Items.IndexOf(this) : -1;

      internal GridControl Grid { get; set; }

      /// <summary>Starts a change of the row; the cells show each change at once all the same.</summary>
      public void BeginEdit() { }

      /// <summary>Ends a change of the row and lays the grid out again.</summary>
      public void EndEdit() { Grid?.LayoutRows(); }

      /// <summary>Scrolls the grid as little as needed to show the whole row.</summary>
      public void BringIntoView() { Grid?.BringRowIntoView(this); }

      void ISupportInitialize.BeginInit() { }

      void ISupportInitialize.EndInit() { }
   }

   /// <summary>The data rows of a grid, top to bottom.</summary>
   public class DataRowCollection
   {
      private readonly GridControl _grid;

      internal DataRowCollection(GridControl grid) { _grid = grid; }

      /// <summary>The number of rows.</summary>
      public int Count => Items.Count;

      /// <summary>The row at an index.</summary>
      public DataRow this[int index] => Items[index];

      internal List<DataRow> Items { get; } = new List<DataRow>();

      /// <summary>
      /// Adds a row at the end, with an empty cell per column, and returns it. It takes
      /// <see cref="DataRow.ReadOnly"/> from the grid's <see cref="GridControl.DataRowTemplate"/>.
      /// </summary>
      public DataRow AddNew()
      {
         DataRow row = new DataRow();
         row.ReadOnly = _grid.DataRowTemplate != null && _grid.DataRowTemplate.ReadOnly;
         row.Grid = _grid;
         for (int c = 0; c < _grid.Columns.Count; c++)
         {
            row.Cells.Items.Add(new Cell(row));
         }
         Items.Add(row);
         _grid.LayoutRows();
         return row;
      }

      /// <summary>Takes a row and its hosted controls out of the grid; the rows below move up.</summary>
      /// <param name="row">The row; nothing happens if it is not in this grid.</param>
      public void Remove(DataRow row)
      {
         if (row != null && Items.Remove(row))
         {
            row.Grid = null;
            row.Cells.Items.ForEach(cell => _grid.HostChanged(cell.HostedControl, null));
            _grid.LayoutRows();
         }
      }
   }

   /// <summary>The cells of a data row, one per column.</summary>
   public class CellCollection
   {
      internal CellCollection() { }

      /// <summary>The cell in the column at an index.</summary>
      public Cell this[int index] => Items[index];

      internal int Count => Items.Count;

      internal List<Cell> Items { get; } = new List<Cell>();
   }

   /// <summary>
   /// A cell of a data row. It paints its <see cref="Value"/> as text in its
   /// <see cref="ForeColor"/>, or, when it has a <see cref="CellViewerManager"/>, hosts the
   /// viewer's control instead.
   /// </summary>
   public class Cell
   {
      private readonly DataRow _row;
      private object _value;
      private Color _foreColor;
      private CellViewerManager _viewer;

      internal Cell(DataRow row) { _row = row; }

      /// <summary>
      /// The value, painted as text. A hosted <see cref="ProgressBar"/> that is not a marquee
      /// shows it as a whole number, held within the bar's minimum and maximum.
      /// </summary>
      public object Value
      {
         get { return _value; }
         set { _value = value; ShowValue(); _row.Grid?.LayoutRows(); }
      }

      /// <summary>The color of the text; empty means the grid's ForeColor.</summary>
      public Color ForeColor
      {
         get { return _foreColor; }
         set { _foreColor = value; _row.Grid?.LayoutRows(); }
      }

      /// <summary>Kept as set; cells are never edited in place.</summary>
      public bool ReadOnly { get; set; }

      /// <summary>
      /// The viewer whose control the cell hosts instead of its text, or null for the text. The
      /// control gets the clicks made on it.
      /// </summary>
      public CellViewerManager CellViewerManager
      {
         get { return _viewer; }
         set
         {
            Control old = HostedControl;
            _viewer = value;
            ShowValue();
            _row.Grid?.HostChanged(old, HostedControl);
         }
      }

      /// <summary>Kept as set; the viewer's control gets the clicks without it.</summary>
      public CellEditorManager CellEditorManager { get; set; }

      internal Control HostedControl => _viewer?.Control;

      // Shows the value on a hosted progress bar.
      private void ShowValue()
      {
         ProgressBar bar = HostedControl as ProgressBar;
         if (bar == null || bar.Style == ProgressBarStyle.Marquee || _value == null)
         {
            return;
         }
         int number;
         try
         {
            number = Convert.ToInt32(_value, CultureInfo.InvariantCulture);
         }
         catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
         {
            return;
         }
         bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, number));
      }
   }

   /// <summary>A row fixed above the data rows of a grid.</summary>
   public abstract class HeaderRow
   {
      private bool _visible = true;

      /// <summary>Whether the row shows.</summary>
      public bool Visible
      {
         get { return _visible; }
         set { _visible = value; Grid?.LayoutRows(); }
      }

      internal GridControl Grid { get; set; }
   }

   /// <summary>A header row for grouping; this grid does not group, so it never takes space.</summary>
   public class GroupByRow : HeaderRow
   {
   }

   /// <summary>A header row that shows the column names when visible.</summary>
   public class ColumnManagerRow : HeaderRow, ISupportInitialize
   {
      void ISupportInitialize.BeginInit() { }

      void ISupportInitialize.EndInit() { }
   }

   /// <summary>The header rows of a grid, top to bottom.</summary>
   public class HeaderRowCollection
   {
      private readonly GridControl _grid;

      internal HeaderRowCollection(GridControl grid) { _grid = grid; }

      internal List<HeaderRow> Items { get; } = new List<HeaderRow>();

      /// <summary>Adds a header row below those already added.</summary>
      /// <param name="row">A <see cref="GroupByRow"/> or <see cref="ColumnManagerRow"/>.</param>
      public void Add(HeaderRow row)
      {
         if (row == null)
         {
            throw new ArgumentNullException("row");
         }
         row.Grid = _grid;
         Items.Add(row);
         _grid.LayoutRows();
      }
   }
}
