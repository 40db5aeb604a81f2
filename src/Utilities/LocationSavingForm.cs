using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Security;
using System.Windows.Forms;

namespace Torlalor.UpdateManager.Utilities
{
   /// <summary>
   /// A form that remembers where it was: it restores the saved location when it is first shown and
   /// saves the location when it is moved or hidden. The location is kept as "x,y" in
   /// WindowLocation.txt in the data folder; without a usable saved location the form is centred
   /// on the primary screen.
   /// </summary>
   public class LocationSavingForm : Form
   {
      private const string LocationFileName = "WindowLocation.txt";

      // Set once the saved location has been applied; nothing is saved before, so a form hidden
      // before it was ever shown does not overwrite the saved location.
      private bool _locationRestored;
      private string _lastSaved;

      /// <summary>
      /// Creates the form, placed by this class rather than by the system.
      /// </summary>
      public LocationSavingForm()
      {
         StartPosition = FormStartPosition.Manual;
      }

      /// <summary>
      /// Moves the form to its saved location (or the centre of the screen) before it is first shown.
      /// </summary>
      protected override void OnLoad(EventArgs e)
      {
         if (!_locationRestored)
         {
            Point saved;
            Location = TryReadLocation(out saved) && IsOnScreen(saved) ? saved : CentredLocation();
            _locationRestored = true;
         }
         base.OnLoad(e);
      }

      /// <summary>
      /// Saves the location when the form is moved while visible.
      /// </summary>
      protected override void OnLocationChanged(EventArgs e)
      {
         base.OnLocationChanged(e);
         if (Visible)
         {
            SaveLocation();
         }
      }

      /// <summary>
      /// Saves the location when the form is hidden.
      /// </summary>
      protected override void OnVisibleChanged(EventArgs e)
      {
         if (!Visible)
         {
            SaveLocation();
         }
         base.OnVisibleChanged(e);
      }

      private void SaveLocation()
      {
         // A minimised or maximised form is not where it would be restored to.
         if (!_locationRestored || WindowState != FormWindowState.Normal)
         {
            return;
         }
         string text = Location.X.ToString(CultureInfo.InvariantCulture) + "," + Location.Y.ToString(CultureInfo.InvariantCulture);
         if (text == _lastSaved)
         {
            return;
         }
         try
         {
            File.WriteAllText(DataFolder.GetPath(LocationFileName), text);
            _lastSaved = text;
         }
         catch (Exception ex) when (IsFileError(ex))
         {
            Logger.DefaultInstance.TryLog(this, ex);
         }
      }

      private bool TryReadLocation(out Point location)
      {
         location = Point.Empty;
         string text;
         try
         {
            string path = DataFolder.GetPath(LocationFileName);
            if (!File.Exists(path))
            {
               return false;
            }
            text = File.ReadAllText(path);
         }
         catch (Exception ex) when (IsFileError(ex))
         {
            Logger.DefaultInstance.TryLog(this, ex);
            return false;
         }
         string[] parts = text.Trim().Split(',');
         int x, y;
         if (parts.Length != 2
            || !int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out x)
            || !int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out y))
         {
            return false;
         }
         location = new Point(x, y);
         _lastSaved = text.Trim();
         return true;
      }

      // True when the title bar at the given location is visible enough on some screen to grab it.
      private bool IsOnScreen(Point location)
      {
         Rectangle titleBar = new Rectangle(location, new Size(Width, SystemInformation.CaptionHeight));
         foreach (Screen screen in Screen.AllScreens)
         {
            Rectangle visible = Rectangle.Intersect(screen.WorkingArea, titleBar);
            if (visible.Width >= Math.Min(100, Width) && visible.Height > 0)
            {
               return true;
            }
         }
         return false;
      }

      private Point CentredLocation()
      {
         Rectangle area = Screen.PrimaryScreen.WorkingArea;
         return new Point(area.X + Math.Max(0, (area.Width - Width) / 2), area.Y + Math.Max(0, (area.Height - Height) / 2));
      }

      private static bool IsFileError(Exception ex)
      {
         return ex is IOException || ex is UnauthorizedAccessException || ex is SecurityException
            || ex is NotSupportedException || ex is ArgumentException;
      }
   }
}
