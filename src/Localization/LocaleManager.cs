using System.Globalization;
using System.Resources;

namespace Torlalor.UpdateManager.Localization
{
    /// <summary>
    /// Gives the texts shown for an error number: a short description and longer details, read from
    /// ErrorMessages.resx (entries <c>Error_{number}_Description</c> and <c>Error_{number}_Details</c>,
    /// with <c>m</c> in place of the minus sign of a negative number).
    /// </summary>
    public static class LocaleManager
    {
        private static readonly ResourceManager ErrorMessages =
            new ResourceManager("Torlalor.UpdateManager.UpdateProcess.Localization.ErrorMessages", typeof(LocaleManager).Assembly);

        /// <summary>
        /// Returns the description of the given error number, or a generic "unknown error" text when
        /// the number has none.
        /// </summary>
        /// <param name="errorNumber">A number of one of the error enums, an installer result or another error number.</param>
        public static string GetErrorDescription(int errorNumber)
        {
            string description = GetText(errorNumber, "Description");
            if (string.IsNullOrEmpty(description))
            {
                description = string.Format(CultureInfo.CurrentCulture, Strings.UnknownErrorDescription, errorNumber);
            }
            return description;
        }

        /// <summary>
        /// Returns the details of the given error number, or <see cref="Strings.ErrorDetailsNotFoundText"/>
        /// when the number has none.
        /// </summary>
        /// <param name="errorNumber">A number of one of the error enums, an installer result or another error number.</param>
        public static string GetErrorDetails(int errorNumber)
        {
            string details = GetText(errorNumber, "Details");
            if (string.IsNullOrEmpty(details))
            {
                details = Strings.ErrorDetailsNotFoundText;
            }
            return details;
        }

        private static string GetText(int errorNumber, string part)
        {
            string number = errorNumber.ToString(CultureInfo.InvariantCulture).Replace("-", "m");
            return ErrorMessages.GetString("Error_" + number + "_" + part, CultureInfo.CurrentUICulture);
        }
    }
}
