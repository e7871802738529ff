/*
 * Declares shared enums and two generic event-handler types in Gotham_Common. Each enum assigns
 * explicit integer values starting at zero, so anything that stores or compares these values as
 * numbers relies on them staying as written. IWeakEventHandler pairs an EventHandler<E> with a
 * WeakReference to its target. UnregisterCallback is a delegate that receives a handler to remove.
 * Both constrain E to EventArgs so they fit the standard EventHandler<E> pattern.
 */
using System;

namespace Gotham_Common
{
    public enum AWARENESS_MODAL
    {
        SmartTasks = 0,
        MobileFax = 1,
        PAORPP = 2
    }

    public enum AppCommand
    {
        None = 0,
        RedrawCarousel = 1,
        LaunchQuickRef = 2,
        HandleAlertResult = 3
    }

    public enum HPC_SIGNIN_ERROR
    {
        LoginUnavailable = 0,
        LoginCancelled = 1,
        SignInError = 2,
        TimeCheckError = 3,
        Unknown = 4
    }

    /// <summary>
    /// Keeps the handler apart from a WeakReference to its target, so whoever holds this can check
    /// whether the target is still alive without keeping it alive.
    /// </summary>
    public interface IWeakEventHandler<E> where E : EventArgs
    {
        EventHandler<E> Handler { get; }

        WeakReference Target { get; }
    }

    public enum LAST_NSWIN_STATE
    {
        None = 0,
        Will_Miniaturize = 1,
        Did_Miniaturize = 2,
        Did_Deminiaturize = 3,
        hide = 4
    }

    public enum NavDirection
    {
        Forward = 0,
        Back = 1
    }

    public enum SCAN_INITIATED_SCREEN
    {
        Default = 0,
        Thumbnail = 1,
        Images = 2
    }

    public enum SubViewCommand
    {
        None = 0,
        MouseDown = 1,
        Forward = 2,
        Back = 3,
        SetToolbar = 4,
        SetNavControl = 5,
        RewindToCommand = 6,
        InviteToPrint = 7,
        ShowInstallToPrint = 8,
        SmartSecurity = 9,
        SupplyDetails = 10,
        Maintenance = 11,
        EmbeddedWebServer = 12,
        DeviceAuth = 13,
        ShowFWUpdateNeed = 14,
        ShowForceUpdateNeeded = 15
    }

    public enum ToolbarItem
    {
        Navigation = 0,
        Home = 1,
        Status = 2,
        Title = 3,
        Picker = 4,
        Add = 5,
        Activities = 6,
        Delete = 7,
        Rotate = 8,
        EditScan = 9,
        EditRevert = 10,
        EditDone = 11,
        HPCName = 12,
        NSToolbarFlexibleSpaceItem = 13,
        NSToolbarSpaceItem = 14,
        CustomSpace = 15,
        BlankSpace = 16,
        Login = 17,
        QuickRef = 18,
        Settings = 19,
        Share = 20
    }

    /// <summary>
    /// Takes the EventHandler&lt;E&gt; to remove, with the same EventArgs constraint as
    /// IWeakEventHandler, so both can be used for the same E.
    /// </summary>
    public delegate void UnregisterCallback<E>(EventHandler<E> eventHandler) where E : EventArgs;
}
