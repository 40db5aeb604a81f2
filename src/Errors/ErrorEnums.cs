namespace Torlalor.UpdateManager.Errors
{
    // The four error enums share one number space: a dialog shows only the number, so no two
    // members of any of them may have the same value.

    /// <summary>
    /// Errors of the download manager (download, validation and disk checks).
    /// </summary>
    public enum DownloadManagerErrors
    {
        DM_SUCCESS = 0,
        APPLICATION_UNKNOWN_ERROR = 100,
        DM_DOWNLOADERROR = 101,
        DM_DOWNLOAD_NOT_EXIST = 102,
        DM_DRIVESPACE = 103,
        DM_INTEGRITY = 104,
        DM_INVALIDDATASIZE = 105,
        DM_INVALID_PARAM = 106,
        DM_NOT_ENOUGH_RIGHT = 107,
        DM_READ_FAILED = 108,
        DM_SERVERERROR = 109,
        DM_SERVER_MAINTENANCE = 110,
        InsufficientDataForInternetDownload = 111
    }

    /// <summary>
    /// Errors of the update process (installation, self update, connection).
    /// </summary>
    public enum UpdateManagerErrors
    {
        WebErrorExceptionThrown = 200,
        InstallError = 201,
        ProductAlreadyRunning = 202,
        SelfUpdateStartFailed = 203,
        SelfUpdateCompleteFailed = 204,
        FailedPrerequisiteError = 205,
        FailedToInstallPrerequisiteError = 206,
        FailedToInstallUpdateErrorInternetConnectivity = 207,
        UnhandledExceptionUpdateProcessControllerInstallUpdates = 208
    }

    /// <summary>
    /// Errors of the communication with the update server.
    /// </summary>
    public enum MinderUpdateErrors
    {
        UpdateNoDataRecieved = 300,
        UpdateDownloadTimeOut = 301,
        FailedToReceiveExecutableFileSizeError = 302,
        UpdateConnectionCancelled = 303,
        UpdateFileNotExistError = 304
    }

    /// <summary>
    /// Results of checking a downloaded installer.
    /// </summary>
    public enum DownloadResult
    {
        UntrustedCertificate = 400
    }
}
