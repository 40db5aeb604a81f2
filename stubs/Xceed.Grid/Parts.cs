// This is a stand-in for the third-party Xceed Grid for .NET component (no registry serves it),
// written from the update view's calls only. It holds just the members UpdateProcessView uses.
using System.Drawing;

namespace Xceed.Grid
{
   /// <summary>Holds the license key of the grid; this stand-in needs none and only keeps it.</summary>
   public static class Licenser
   {
      /// <summary>The license key, kept as set.</summary>
      public static string LicenseKey { get; set; }
   }

   /// <summary>A part of the grid that can be shown or hidden; this stand-in draws none of them.</summary>
   public class GridPart
   {
      /// <summary>Kept as set.</summary>
      public bool Visible { get; set; } = true;
   }

   /// <summary>Colors for a state of a row or of the grid; kept as set.</summary>
   public class VisualStyle
   {
      /// <summary>Kept as set.</summary>
      public Color BackColor { get; set; }
      /// <summary>Kept as set.</summary>
      public Color ForeColor { get; set; }
      /// <summary>Kept as set.</summary>
      public bool OverrideUIStyle { get; set; }
   }

   /// <summary>Where the text of a column sits in its cells.</summary>
   public enum HorizontalAlignment
   {
      /// <summary>At the left edge.</summary>
      Left,
      /// <summary>In the middle.</summary>
      Center,
      /// <summary>At the right edge.</summary>
      Right
   }

   /// <summary>Which scroll bars a grid may show (columns are cut at the right, never scrolled).</summary>
   public enum GridScrollBars
   {
      /// <summary>No scroll bar; the rows still scroll with the wheel and <see cref="GridControl.Scroll"/>.</summary>
      None,
      /// <summary>A vertical scroll bar when the rows overflow.</summary>
      Vertical
   }

   /// <summary>Which parts of a grid are made only while in view; kept as set.</summary>
   public enum UIVirtualizationMode
   {
      /// <summary>Nothing is virtualized.</summary>
      None,
      /// <summary>Rows are virtualized.</summary>
      Rows
   }

   /// <summary>Where <see cref="GridControl.Scroll"/> moves the view.</summary>
   public enum ScrollDirection
   {
      /// <summary>To the first row.</summary>
      Top,
      /// <summary>To the last row.</summary>
      Bottom
   }
}
