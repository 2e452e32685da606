/*
 * Keys under which system parameters are stored, one constant per parameter the program reads.
 * Each value is the constant's own name as text, so a constant can be passed straight to
 * SystemParameterManager.GetByKey or set as a SystemParameter's Key.
 */
namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The keys of the system parameters that the program reads.
    /// </summary>
    public static class SystemParameterKeys
    {
        /// <summary>
        /// Changing a value here stops lookups from finding rows already saved under the old text,
        /// because GetByKey compares the stored [Key] with this string.
        /// </summary>
        public const string ProductKey = "ProductKey";
        public const string CustomerName = "CustomerName";
        public const string EnvironmentName = "EnvironmentName";
        public const string EnvironmentColor = "EnvironmentColor";
        public const string UseActiveDirectoryGroups = "UseActiveDirectoryGroups";
        public const string UseContracts = "UseContracts";
        public const string AllowResubmit = "AllowResubmit";
        public const string AllowRepair = "AllowRepair";
        public const string DaysToKeepMessageEventsDefault = "DaysToKeepMessageEventsDefault";
        public const string DaysToKeepMessageDataDefault = "DaysToKeepMessageDataDefault";
        public const string DaysToKeepMessageContextDefault = "DaysToKeepMessageContextDefault";
        public const string ProductArtifactsPath = "ProductArtifactsPath";
        public const string SqlServer = "SqlServer";
        public const string ResendWebhookSettings = "ResendWebhookSettings";
        public const string ResubmitContextValuesForActiveMQ = "ResubmitContextValuesForActiveMQ";
        public const string StylesheetScriptsEnabled = "StylesheetScriptsEnabled";
    }
}
