namespace IXVEVO.JWeb.Portable
{
    /// <summary>
    /// Where a JWeb page was opened from (JWebExtensionArgs.Source).
    /// </summary>
    public enum JWebSource
    {
    }
}
