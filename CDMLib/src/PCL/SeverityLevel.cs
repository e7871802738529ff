namespace CDMLib.PCL {
    /// <summary>
    /// Log severity; a higher value is more verbose. Data is written whatever the level.
    /// </summary>
    internal enum SeverityLevel {
        Error,
        Warning,
        Trace,
        Debug,
        Data
    }
}
