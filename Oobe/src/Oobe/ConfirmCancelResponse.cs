namespace Oobe
{
    /// <summary>
    /// Values are explicit. Keep the existing numbers when adding new responses.
    /// </summary>
    public enum ConfirmCancelResponse
    {
        Back = 0,
        Install = 1,
        Ok = 2,

        // The set-up pages read the Back response (the dialog closed, set-up goes on) under
        // these names too.
        Cancel = Back,
        Close = Back,
        Keep = Back,
        None = Back,
        Dismiss = Back,
        Donotshow = Back,
        BackArrow = Back,
        Resume = Back
    }
}
