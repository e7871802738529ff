namespace Oobe
{
    /// <summary>
    /// The values that the set-up error dialogs of OobeViewController give their buttons, and
    /// read back from the alert's result.
    /// </summary>
    public enum AlertButtonState
    {
        Retry = 1,
        GotoNetwork = 2,
        Restart = 3,
        Skip = 4
    }
}
