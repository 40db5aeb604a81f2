namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
    /// Fixed texts of the update process.
    /// </summary>
    internal static class StringConstants
    {
        /// <summary>Number format of the download rate.</summary>
        public const string SpeedDisplayFormat = "0.0";

        // The restart of the update manager: the command tool waits, then starts the program again.
        public const string CmdToolName = "cmd.exe";
        public const string ArgumentsAndParameters = "/c timeout /t 5 && start \"\" \"";
        public const string StandaloneToolsArgument = "\"";
        public const string UpdateManagerProcessName = "UpdateManager";
    }
}
