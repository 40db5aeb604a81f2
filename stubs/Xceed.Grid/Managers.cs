// This is a stand-in for the third-party Xceed Grid for .NET component (no registry serves it),
// written from the update view's calls only. It holds just the members UpdateProcessView uses.
using System;
using System.Windows.Forms;

namespace Xceed.Grid.Viewers
{
   /// <summary>Shows a control in a cell instead of the cell's text.</summary>
   public class CellViewerManager
   {
      /// <summary>Creates a viewer for a control.</summary>
      /// <param name="control">The control hosted in the cell; it gets the clicks made on it.</param>
      /// <param name="text">A string the caller passes along (empty or "0" in the view); not used.</param>
      public CellViewerManager(Control control, string text)
      {
         if (control == null)
         {
            throw new ArgumentNullException("control");
         }
         Control = control;
      }

      internal Control Control { get; private set; }
   }
}

namespace Xceed.Grid.Editors
{
   /// <summary>
   /// An editor for a cell. This grid never edits in place, so an editor does nothing: the
   /// viewer's control gets the clicks by itself.
   /// </summary>
   public class CellEditorManager
   {
      /// <summary>Creates an editor for a control.</summary>
      /// <param name="control">The control that would edit the cell; not used.</param>
      /// <param name="text">A string the caller passes along; not used.</param>
      /// <param name="first">A flag the caller passes along; not used.</param>
      /// <param name="second">A flag the caller passes along; not used.</param>
      public CellEditorManager(Control control, string text, bool first, bool second)
      {
      }
   }
}
