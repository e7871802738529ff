namespace IXVEVO.Jarvis.WebViewCore
{
    /// <summary>
    /// Base of the native plugins; the web view that loads a plugin sets itself here.
    /// </summary>
    public abstract class Plugin
    {
        public IJWebView WebView { get; internal set; }
    }
}
