// This is a stand-in for the third-party Xceed Grid for .NET component (no registry serves it),
// written from the update view's calls only. It holds just the members UpdateProcessView uses.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Xceed.Grid
{
   /// <summary>
   /// A grid that shows its data rows one under another, each cell painting its value as text or
   /// hosting the control of its viewer, with a vertical scroll bar when the rows overflow.
   /// </summary>
   public class GridControl : Control, ISupportInitialize
   {
      private readonly VScrollBar _scrollBar = new VScrollBar();
      private BorderStyle _borderStyle = BorderStyle.Fixed3D;
      private GridScrollBars _scrollBars = GridScrollBars.Vertical;
      private Color _gridLineColor = SystemColors.ControlLight;
      // Index of the data row shown at the top of the view; rows scroll a whole row at a time.
      private int _topRow;
      private bool _initializing;
      private bool _layingOut;

      /// <summary>Creates an empty grid with no columns and no rows.</summary>
      public GridControl()
      {
         SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
         BackColor = SystemColors.Window;
         ForeColor = SystemColors.WindowText;
         Columns = new ColumnCollection(this);
         DataRows = new DataRowCollection(this);
         FixedHeaderRows = new HeaderRowCollection(this);
         _scrollBar.Visible = false;
         _scrollBar.ValueChanged += ScrollBar_ValueChanged;
         Controls.Add(_scrollBar);
      }

      /// <summary>The columns, left to right.</summary>
      public ColumnCollection Columns { get; private set; }

      /// <summary>The data rows, top to bottom.</summary>
      public DataRowCollection DataRows { get; private set; }

      /// <summary>
      /// Rows fixed above the data rows. A visible <see cref="ColumnManagerRow"/> shows the column
      /// names there; a <see cref="GroupByRow"/> never takes space, since this grid does not group.
      /// </summary>
      public HeaderRowCollection FixedHeaderRows { get; private set; }

      /// <summary>The row whose settings new data rows take (only <see cref="DataRow.ReadOnly"/>).</summary>
      public DataRow DataRowTemplate { get; set; }

      /// <summary>The border drawn around the grid (3D at first).</summary>
      public BorderStyle BorderStyle
      {
         get { return _borderStyle; }
         set { _borderStyle = value; LayoutRows(); }
      }

      /// <summary>Whether a vertical scroll bar shows when the rows overflow (the default).</summary>
      public GridScrollBars ScrollBars
      {
         get { return _scrollBars; }
         set { _scrollBars = value; LayoutRows(); }
      }

      /// <summary>The color of the lines between rows and between columns.</summary>
      public Color GridLineColor
      {
         get { return _gridLineColor; }
         set { _gridLineColor = value; Invalidate(); }
      }

      // Settings kept as set: this grid never edits in place, selects rows, draws tree lines or
      // focus rectangles, and has no row selector pane or fixed column splitter.

      /// <summary>Kept as set; the lines are drawn solid in <see cref="GridLineColor"/>.</summary>
      public Color GridLineBackColor { get; set; }
      /// <summary>Kept as set; cells are never edited in place.</summary>
      public bool ReadOnly { get; set; }
      /// <summary>Kept as set; cells are never edited in place.</summary>
      public bool SingleClickEdit { get; set; }
      /// <summary>Kept as set; rows are never selected.</summary>
      public SelectionMode SelectionMode { get; set; }
      /// <summary>Kept as set; rows are never selected.</summary>
      public Color SelectionBackColor { get; set; }
      /// <summary>Kept as set; rows are never selected.</summary>
      public Color SelectionForeColor { get; set; }
      /// <summary>Kept as set; rows are never selected.</summary>
      public Color InactiveSelectionBackColor { get; set; }
      /// <summary>Kept as set; rows are never selected.</summary>
      public Color InactiveSelectionForeColor { get; set; }
      /// <summary>Kept as set; rows are never selected.</summary>
      public VisualStyle SelectionVisualStyle { get; } = new VisualStyle();
      /// <summary>Kept as set; no focus rectangle is drawn.</summary>
      public bool ShowFocusRectangle { get; set; }
      /// <summary>Kept as set; there is no tree.</summary>
      public bool ShowTreeLines { get; set; }
      /// <summary>Kept as set; there is no tree.</summary>
      public Color TreeLineColor { get; set; }
      /// <summary>Kept as set; there is no row selector pane.</summary>
      public GridPart RowSelectorPane { get; } = new GridPart();
      /// <summary>Kept as set; there is no fixed column splitter.</summary>
      public GridPart FixedColumnSplitter { get; } = new GridPart();
      /// <summary>Kept as set; the controls hosted in rows out of view are always hidden.</summary>
      public UIVirtualizationMode UIVirtualizationMode { get; set; }

      /// <summary>The height of every row in pixels: 22, or more for a large font.</summary>
      internal int RowHeight => Math.Max(22, Font.Height + 6);

      /// <summary>
      /// Scrolls the rows: <see cref="ScrollDirection.Top"/> shows the first row at the top,
      /// <see cref="ScrollDirection.Bottom"/> the last row at the bottom.
      /// </summary>
      /// <param name="direction">Where to scroll.</param>
      public void Scroll(ScrollDirection direction)
      {
         _topRow = direction == ScrollDirection.Top ? 0 : int.MaxValue;
         LayoutRows();
      }

      void ISupportInitialize.BeginInit() { _initializing = true; }

      void ISupportInitialize.EndInit() { _initializing = false; LayoutRows(); }

      /// <summary>Scrolls as little as needed to show the whole of a row.</summary>
      internal void BringRowIntoView(DataRow row)
      {
         int index = row.Index, fullRows = FullRowsInView();
         if (index >= 0 && index < _topRow)
         {
            _topRow = index;
         }
         else if (index >= _topRow + fullRows)
         {
            _topRow = index - fullRows + 1;
         }
         LayoutRows();
      }

      /// <summary>
      /// Places the scroll bar and the controls hosted in cells, shows only those of rows in view,
      /// and repaints.
      /// </summary>
      internal void LayoutRows()
      {
         if (_initializing || _layingOut)
         {
            return;
         }
         _layingOut = true;
         try
         {
            Rectangle rows = RowsArea();
            int fullRows = FullRowsInView(), count = DataRows.Count;
            _topRow = Math.Max(0, Math.Min(_topRow, count - fullRows));
            bool bar = _scrollBars == GridScrollBars.Vertical && count > fullRows;
            if (bar)
            {
               _scrollBar.Bounds = new Rectangle(rows.Right - _scrollBar.Width, rows.Top, _scrollBar.Width, rows.Height);
               _scrollBar.Maximum = count - 1;
               _scrollBar.LargeChange = fullRows;
               _scrollBar.Value = _topRow;
            }
            _scrollBar.Visible = bar;
            for (int i = 0; i < count; i++)
            {
               bool inView = i >= _topRow && RowTop(i) < rows.Bottom;
               for (int c = 0; c < DataRows[i].Cells.Count; c++)
               {
                  Control hosted = DataRows[i].Cells[c].HostedControl;
                  if (hosted != null)
                  {
                     Rectangle cell = CellBounds(RowTop(i), c);
                     hosted.Bounds = HostedBounds(hosted, cell, Columns[c].HorizontalAlignment);
                     hosted.Visible = inView && cell.Width > 0;
                  }
               }
            }
         }
         finally
         {
            _layingOut = false;
         }
         Invalidate();
      }

      /// <summary>Takes a cell's old viewer control out of the grid and puts the new one in.</summary>
      internal void HostChanged(Control oldControl, Control newControl)
      {
         if (oldControl != null && oldControl != newControl)
         {
            oldControl.TextChanged -= Hosted_TextChanged;
            Controls.Remove(oldControl);
         }
         if (newControl != null && newControl.Parent != this)
         {
            newControl.Visible = false;
            newControl.TextChanged += Hosted_TextChanged;
            Controls.Add(newControl);
         }
         LayoutRows();
      }

      /// <summary>Paints the header band, the cell texts, the grid lines and the border.</summary>
      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);
         Graphics g = e.Graphics;
         Rectangle rows = RowsArea();
         if (HeaderVisible())
         {
            Rectangle content = ContentArea();
            g.FillRectangle(SystemBrushes.Control, content.Left, content.Top, content.Width, RowHeight);
            for (int c = 0; c < Columns.Count; c++)
            {
               Rectangle cell = CellBounds(content.Top, c);
               DrawText(g, Columns[c].Name, cell, SystemColors.ControlText, Columns[c].HorizontalAlignment);
               ControlPaint.DrawBorder3D(g, cell, Border3DStyle.Etched, Border3DSide.Right | Border3DSide.Bottom);
            }
         }
         Region clip = g.Clip;
         g.SetClip(rows, System.Drawing.Drawing2D.CombineMode.Intersect);
         using (Pen line = new Pen(_gridLineColor))
         {
            for (int i = _topRow; i < DataRows.Count && RowTop(i) < rows.Bottom; i++)
            {
               for (int c = 0; c < DataRows[i].Cells.Count; c++)
               {
                  Cell cell = DataRows[i].Cells[c];
                  Rectangle bounds = CellBounds(RowTop(i), c);
                  if (cell.HostedControl == null)
                  {
                     Color color = cell.ForeColor.IsEmpty ? ForeColor : cell.ForeColor;
                     DrawText(g, Convert.ToString(cell.Value, CultureInfo.CurrentCulture), bounds, color, Columns[c].HorizontalAlignment);
                  }
                  g.DrawLine(line, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 1);
               }
               int bottom = RowTop(i) + RowHeight - 1;
               g.DrawLine(line, rows.Left, bottom, rows.Right, bottom);
            }
         }
         g.Clip = clip;
         if (_borderStyle == BorderStyle.FixedSingle)
         {
            ControlPaint.DrawBorder(g, ClientRectangle, SystemColors.WindowFrame, ButtonBorderStyle.Solid);
         }
         else if (_borderStyle == BorderStyle.Fixed3D)
         {
            ControlPaint.DrawBorder3D(g, ClientRectangle, Border3DStyle.Sunken);
         }
      }

      /// <summary>Lays the rows out again for the new size.</summary>
      protected override void OnResize(EventArgs e)
      {
         base.OnResize(e);
         LayoutRows();
      }

      /// <summary>Lays the rows out again, since the row height follows the font.</summary>
      protected override void OnFontChanged(EventArgs e)
      {
         base.OnFontChanged(e);
         LayoutRows();
      }

      /// <summary>Scrolls three rows for each notch of the wheel.</summary>
      protected override void OnMouseWheel(MouseEventArgs e)
      {
         base.OnMouseWheel(e);
         _topRow -= e.Delta / 120 * 3;
         LayoutRows();
      }

      /// <summary>Takes the focus when clicked, so the wheel reaches the grid.</summary>
      protected override void OnMouseDown(MouseEventArgs e)
      {
         base.OnMouseDown(e);
         Focus();
      }

      // A progress bar gets a margin so the row lines show around it. A label is as wide as its
      // text and placed like the column's text, since Mono's link labels draw only left-aligned
      // text right.
      private static Rectangle HostedBounds(Control hosted, Rectangle cell, HorizontalAlignment alignment)
      {
         if (hosted is ProgressBar)
         {
            return Rectangle.Inflate(cell, -4, -3);
         }
         cell = Rectangle.Inflate(cell, -1, -1);
         Label label = hosted as Label;
         if (label != null && label.PreferredWidth < cell.Width)
         {
            int spare = cell.Width - label.PreferredWidth;
            int left = alignment == HorizontalAlignment.Left ? 0 : (alignment == HorizontalAlignment.Center ? spare / 2 : spare);
            cell = new Rectangle(cell.Left + left, cell.Top, label.PreferredWidth, cell.Height);
         }
         return cell;
      }

      // A hosted label's new text may need a new width.
      private void Hosted_TextChanged(object sender, EventArgs e) => LayoutRows();

      private void ScrollBar_ValueChanged(object sender, EventArgs e)
      {
         if (!_layingOut)
         {
            _topRow = _scrollBar.Value;
            LayoutRows();
         }
      }

      private void DrawText(Graphics g, string text, Rectangle bounds, Color color, HorizontalAlignment alignment)
      {
         TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine
            | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.LeftAndRightPadding;
         flags |= alignment == HorizontalAlignment.Center ? TextFormatFlags.HorizontalCenter
            : (alignment == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left);
         TextRenderer.DrawText(g, text, Font, bounds, color, flags);
      }

      // The client area inside the border.
      private Rectangle ContentArea()
      {
         int inset = _borderStyle == BorderStyle.None ? 0 : (_borderStyle == BorderStyle.FixedSingle ? 1 : 2);
         return Rectangle.Inflate(ClientRectangle, -inset, -inset);
      }

      // The area below the header band where data rows show, scroll bar included.
      private Rectangle RowsArea()
      {
         Rectangle content = ContentArea();
         int header = HeaderVisible() ? RowHeight : 0;
         return new Rectangle(content.Left, content.Top + header, content.Width, Math.Max(0, content.Height - header));
      }

      private bool HeaderVisible() => FixedHeaderRows.Items.Exists(row => row is ColumnManagerRow && row.Visible);

      private int FullRowsInView() => Math.Max(1, RowsArea().Height / RowHeight);

      private int RowTop(int index) => RowsArea().Top + (index - _topRow) * RowHeight;

      // A cell's rectangle in a row starting at top, cut at the right where the rows end or the
      // scroll bar starts.
      private Rectangle CellBounds(int top, int column)
      {
         Rectangle rows = RowsArea();
         int right = _scrollBar.Visible ? rows.Right - _scrollBar.Width : rows.Right;
         int left = rows.Left;
         for (int c = 0; c < column; c++)
         {
            left += Columns[c].Width;
         }
         int width = Math.Max(0, Math.Min(left + Columns[column].Width, right) - left);
         return new Rectangle(left, top, width, RowHeight);
      }
   }
}
