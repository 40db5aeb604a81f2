using System;

namespace Torlalor.UpdateManager.Errors
{
    /// <summary>
    /// An error of the update manager, carrying the number of one of the error enums.
    /// </summary>
    [Serializable]
    public class ErrorException : Exception
    {
        /// <summary>
        /// Creates the exception for the given error enum member.
        /// </summary>
        public ErrorException(Enum error)
            : this(error, null)
        {
        }

        /// <summary>
        /// Creates the exception for the given error enum member, with the exception that caused it.
        /// </summary>
        public ErrorException(Enum error, Exception innerException)
            : base(error.ToString(), innerException)
        {
            ErrorNumber = Convert.ToInt32(error);
        }

        /// <summary>
        /// The error number, shared by all the error enums.
        /// </summary>
        public int ErrorNumber { get; private set; }
    }

    /// <summary>
    /// An error of a web request to the update server.
    /// </summary>
    [Serializable]
    public class WebErrorException : ErrorException
    {
        /// <summary>
        /// Creates the exception for the given error enum member, with the exception that caused it.
        /// </summary>
        public WebErrorException(Enum error, Exception innerException)
            : base(error, innerException)
        {
        }
    }
}
