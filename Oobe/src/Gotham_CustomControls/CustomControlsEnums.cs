/*
 * Declares enums for the custom controls: alert button styles, alert styles, crop sizes, indicator
 * colours and mouse states, each numbered from zero.
 */
namespace Gotham_CustomControls
{
    public enum AlertButtonStyle
    {
        Primary = 0,
        Secondary = 1,
        Link = 2
    }

    public enum AlertStyle
    {
        Information = 0,
        Warning = 1,
        Error = 2,
        Question = 3,
        Success = 4
    }

    public enum CropSize
    {
        Custom = 0,
        A4 = 1,
        Letter = 2,
        Square = 3,
        FourbySix = 4,
        FivebySeven = 5,
        Threeandhalfbyfive = 6,
        MouseDraggedArea = 7
    }

    public enum IndicatorColor
    {
        PhotoBlack = 0,
        Cyan = 1,
        Magenta = 2,
        Yellow = 3,
        TriColor = 4,
        Gray = 5,
        Black = 6,
        MatteBlack = 7
    }

    /// <summary>
    /// Values follow the order of a pointer interaction: normal, entered, pressed, released and
    /// exited.
    /// </summary>
    public enum MouseState
    {
        MouseNormal = 0,
        MouseEntered = 1,
        MouseDown = 2,
        MouseUp = 3,
        MouseExited = 4
    }
}
