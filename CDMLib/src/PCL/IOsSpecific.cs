namespace CDMLib.PCL
{
    /// <summary>
    /// What the library needs from the platform it runs on: folders, identities and system facts.
    /// </summary>
    public interface IOsSpecific
    {
        string GetConfigFilePath();

        string GetLocalSettingsFolder();

        string GetSchemasFolder();

        string GetTempFolder();

        string GetExecutableName();

        string GetAppVersion();

        string GetPcUuid();

        string GetPcModelName();

        SysInfo GetSysInfo();
    }

    /// <summary>
    /// The platform implementation in use, set when an Api is created.
    /// </summary>
    public static class OsSpecificGlobal
    {
        public static IOsSpecific Instance { get; set; }
    }
}
