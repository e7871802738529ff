namespace IXVEVO.Jarvis.WebViewCore
{
    /// <summary>
    /// Base of the application's own plugins.
    /// </summary>
    public abstract class JWebPluginBase : Plugin
    {
    }
}
