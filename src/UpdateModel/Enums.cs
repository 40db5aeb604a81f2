namespace Torlalor.UpdateManager.UpdateModel
{
    /// <summary>
    /// Result of installing an update.
    /// </summary>
    public enum UpdateResult
    {
        Success = 0,
        Fail = 1,
        /// <summary>The user cancelled the installer.</summary>
        Cancelled = -9999
    }

    /// <summary>
    /// Kind of update.
    /// </summary>
    public enum UpdateType
    {
        Standard,
        PriorityOne,
        PriorityTwo,
        Calibration,
        Configuration,
        Data,
        SensitiveData,
        SensitiveCalibration,
        SelfUpdate,
        updateSelf,
        updateSelfDownload
    }

    /// <summary>
    /// Kind of product an update is for.
    /// </summary>
    public enum ProductTypes
    {
        Standard,
        UpdateManager,
        CES
    }
}
