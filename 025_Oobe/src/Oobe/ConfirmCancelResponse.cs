namespace Oobe
{
    /// <summary>
    /// Values are explicit. Keep the existing numbers when adding new responses.
    /// </summary>
    public enum ConfirmCancelResponse
    {
        Back = 0,
        Install = 1,
        Ok = 2
    }
}
