namespace Gotham_Common
{
    /// <summary>
    /// Ids of the alert buttons, passed to AlertArguments.AddButton and read back as AlertResultCommandArgs.Value.
    /// </summary>
    public enum AlertResult
    {
        OK = 1,
        Ok = OK,
        Yes = 2,
        No = 3,
        Cancel = 4,
        TryAgainButton = 5,
        NoWifiBleButton = 6
    }
}
