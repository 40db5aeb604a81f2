using System;
using System.Configuration;
using System.Globalization;

namespace Torlalor.UpdateManager.UpdateModel
{
    /// <summary>
    /// Settings of automatic installation.
    /// </summary>
    public class ScheduleInfo
    {
        /// <summary>Whether updates are installed without showing the window.</summary>
        public bool AutomaticallyInstallUpdates { get; set; }

        /// <summary>Minutes the running products are given before they are ended.</summary>
        public int CountDownTime { get; set; }
    }

    /// <summary>
    /// Reads the schedule settings from the program's settings.
    /// </summary>
    public class UpdateScheduleInfo
    {
        /// <summary>The schedule settings read when this object was created.</summary>
        public ScheduleInfo scheduleInfo;

        public UpdateScheduleInfo()
        {
            scheduleInfo = new ScheduleInfo();
            bool automatic;
            int minutes;
            scheduleInfo.AutomaticallyInstallUpdates = bool.TryParse(ConfigurationManager.AppSettings["AutomaticallyInstallUpdates"], out automatic) && automatic;
            scheduleInfo.CountDownTime = int.TryParse(ConfigurationManager.AppSettings["CountDownTime"], NumberStyles.Integer, CultureInfo.InvariantCulture, out minutes) ? minutes : 5;
        }
    }
}
