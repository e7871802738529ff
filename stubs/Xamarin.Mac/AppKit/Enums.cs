// Stands in for Xamarin.Mac (AppKit): the enumerations that the program names.
using System;

namespace AppKit
{
	public enum NSTextAlignment : ulong { Left = 0, Right = 1, Center = 2, Justified = 3, Natural = 4 }

	public enum NSToolbarDisplayMode : ulong { Default, IconAndLabel, Icon, Label }

	public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }

	[Flags]
	public enum NSFontTraitMask : ulong { Italic = 1, Bold = 2, Unbold = 4, NonStandardCharacterSet = 8, Narrow = 0x10, Expanded = 0x20, Condensed = 0x40, SmallCaps = 0x80, Poster = 0x100, Compressed = 0x200, FixedPitch = 0x400, Unitalic = 0x1000000 }

	[Flags]
	public enum NSTrackingAreaOptions : ulong { MouseEnteredAndExited = 1, MouseMoved = 2, CursorUpdate = 4, ActiveWhenFirstResponder = 16, ActiveInKeyWindow = 32, ActiveInActiveApp = 64, ActiveAlways = 128, AssumeInside = 256, InVisibleRect = 512, EnabledDuringMouseDrag = 1024 }

	public enum NSLineBreakMode : ulong { ByWordWrapping = 0, CharWrapping = 1, Clipping = 2, TruncatingHead = 3, TruncatingTail = 4, TruncatingMiddle = 5, ByTruncatingTail = 4 }

	[Flags]
	public enum NSWindowStyle : ulong { Borderless = 0, Titled = 1, Closable = 2, Miniaturizable = 4, Resizable = 8, Utility = 16, DocModal = 64, NonactivatingPanel = 128, TexturedBackground = 256, UnifiedTitleAndToolbar = 4096, Hud = 8192, FullScreenWindow = 16384, FullSizeContentView = 32768 }

	public enum NSLayoutAttribute : long { NoAttribute = 0, Left = 1, Right, Top, Bottom, Leading, Trailing, Width, Height, CenterX, CenterY, LastBaseline, Baseline = 11, FirstBaseline }

	public enum NSLayoutRelation : long { LessThanOrEqual = -1, Equal = 0, GreaterThanOrEqual = 1 }

	/// <summary>
	/// Only None is declared, whereas AppKit's layout format options also carry alignment and
	/// layout-direction flags.
	/// </summary>
	[Flags]
	public enum NSLayoutFormatOptions : ulong { None = 0 }

	[Flags]
	public enum NSEventModifierMask : ulong { AlphaShiftKeyMask = 65536, ShiftKeyMask = 131072, ControlKeyMask = 262144, AlternateKeyMask = 524288, CommandKeyMask = 1048576, NumericPadKeyMask = 2097152, HelpKeyMask = 4194304, FunctionKeyMask = 8388608, DeviceIndependentModifierFlagsMask = 0xffff0000 }

	public enum NSStackViewDistribution : long { GravityAreas = -1, Fill = 0, FillEqually, FillProportionally, EqualSpacing, EqualCentering }

	public enum NSUserInterfaceLayoutOrientation : long { Horizontal = 0, Vertical = 1 }

	[Flags]
	public enum NSViewResizingMask : ulong { NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4, MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32 }

	public enum NSPrintingOrientation : ulong { Portrait, Landscape }

	public enum NSBezierPathElement : ulong { MoveTo, LineTo, CurveTo, ClosePath }

	public enum NSWindowButton : ulong { CloseButton, MiniaturizeButton, ZoomButton, ToolbarButton, DocumentIconButton, DocumentVersionsButton = 6, FullScreenButton }

	public enum NSBoxType : ulong { NSBoxPrimary, NSBoxSecondary, NSBoxSeparator, NSBoxOldStyle, NSBoxCustom, Primary = 0, Separator = 2, Custom = 4 }

	public enum NSAlertStyle : ulong { Warning = 0, Informational = 1, Critical = 2 }

	public enum NSAlertButtonReturn : long { First = 1000, Second = 1001, Third = 1002 }

	public enum NSButtonType : ulong { MomentaryLightButton, PushOnPushOff, Toggle, Switch, Radio, MomentaryChange, OnOff, MomentaryPushIn, Accelerator, MultiLevelAccelerator }

	public enum NSBezelStyle : ulong { Rounded = 1, RegularSquare, ThickSquare, ThickerSquare, Disclosure, ShadowlessSquare, Circular, TexturedSquare, HelpButton, SmallSquare, TexturedRounded, RoundRect, Recessed, RoundedDisclosure, Inline }

	public enum NSImageScale : ulong { ProportionallyDown = 0, AxesIndependently, None, ProportionallyUpOrDown }

	public enum NSImageAlignment : ulong { Center = 0, Top, TopLeft, TopRight, Left, Bottom, BottomLeft, BottomRight, Right }

	public enum NSBorderType : ulong { NoBorder, LineBorder, BezelBorder, GrooveBorder }

	public enum NSFocusRingType : ulong { Default, None, Exterior }

	public enum NSTitlePosition : ulong { NoTitle, AboveTop, AtTop, BelowTop, AboveBottom, AtBottom, BelowBottom }

	public enum NSRectEdge : ulong { MinXEdge, MinYEdge, MaxXEdge, MaxYEdge }

	[Flags]
	public enum NSUnderlineStyle : long { None = 0, Single = 1, Thick = 2, Double = 9 }

	[Flags]
	public enum NSEventPhase : ulong { None = 0, Began = 1, Stationary = 2, Changed = 4, Ended = 8, Cancelled = 16, MayBegin = 32 }

	[Flags]
	public enum NSDragOperation : ulong { None = 0, Copy = 1, Link = 2, Generic = 4, Private = 8, Move = 16, Delete = 32, AllObsolete = 15, All = ulong.MaxValue }

	public enum NSWindowTitleVisibility : long { Visible, Hidden }

	[Flags]
	public enum NSCollectionViewScrollPosition : ulong { None = 0, Top = 1, CenteredVertically = 2, Bottom = 4, NearestHorizontalEdge = 512, Left = 8, CenteredHorizontally = 16, Right = 32, LeadingEdge = 64, TrailingEdge = 128, NearestVerticalEdge = 256 }

	public enum NSCollectionViewDropOperation : long { On = 0, Before = 1 }

	[Flags]
	public enum NSStringDrawingOptions : ulong { UsesLineFragmentOrigin = 1, UsesFontLeading = 2, DisableScreenFontSubstitution = 4, UsesDeviceMetrics = 8, OneShot = 16, TruncatesLastVisibleLine = 32 }

	[Flags]
	public enum NSEventMask : ulong { LeftMouseDown = 2, LeftMouseUp = 4, RightMouseDown = 8, RightMouseUp = 16, MouseMoved = 32, LeftMouseDragged = 64, RightMouseDragged = 128, MouseEntered = 256, MouseExited = 512, KeyDown = 1024, KeyUp = 2048, FlagsChanged = 4096, ScrollWheel = 4194304, AnyEvent = ulong.MaxValue }

	public enum NSEventType : ulong { LeftMouseDown = 1, LeftMouseUp, RightMouseDown, RightMouseUp, MouseMoved, LeftMouseDragged, RightMouseDragged, MouseEntered, MouseExited, KeyDown, KeyUp, FlagsChanged, ScrollWheel = 22 }

	public enum NSWindowLevel : long { Normal = 0, Dock = 20, Floating = 3, MainMenu = 24, ModalPanel = 8, PopUpMenu = 101, ScreenSaver = 1000, Status = 25, Submenu = 3, TornOffMenu = 3 }

	public enum NSWindowOrderingMode : long { Below = -1, Out, Above }

	public enum NSTableViewSelectionHighlightStyle : long { None = -1, Regular = 0, SourceList = 1 }

	public enum NSTabViewBorderType : ulong { None, Line, Bezel }

	public enum NSTabViewType : ulong { TopTabsBezelBorder, LeftTabsBezelBorder, BottomTabsBezelBorder, RightTabsBezelBorder, NoTabsBezelBorder, NoTabsLineBorder, NoTabsNoBorder }

	public enum NSBitmapImageFileType : ulong { Tiff, Bmp, Gif, Jpeg, Png, Jpeg2000 }

	public enum NSImageInterpolation : ulong { Default, None, Low, High, Medium }

	public enum NSCompositingOperation : ulong { Clear, Copy, SourceOver, SourceIn, SourceOut, SourceAtop, DestinationOver, DestinationIn, DestinationOut, DestinationAtop, Xor, PlusDarker, Highlight, PlusLighter }

	public enum NSImageFrameStyle : ulong { None, Photo, GrayBezel, Groove, Button }

	public enum NSCellImagePosition : ulong { NoImage, ImageOnly, ImageLeft, ImageRight, ImageBelow, ImageAbove, ImageOverlaps, ImageLeading, ImageTrailing }

	[Flags]
	public enum NSPrintPanelOptions : long { ShowsCopies = 1, ShowsPageRange = 2, ShowsPaperSize = 4, ShowsOrientation = 8, ShowsScaling = 16, ShowsPrintSelection = 32, ShowsPageSetupAccessory = 256, ShowsPreview = 131072 }

	public enum NSApplicationLayoutDirection : long { LeftToRight = 0, RightToLeft = 1 }

	public enum NSViewLayerContentsRedrawPolicy : long { Never, OnSetNeedsDisplay, DuringViewResize, BeforeViewResize, Crossfade }

	public enum NSProgressIndicatorStyle : ulong { Bar, Spinning }

	public enum NSTextFieldBezelStyle : ulong { Square, Rounded }

	public enum NSStackViewGravity : long { Top = 1, Leading = 1, Center = 2, Bottom = 3, Trailing = 3 }

	public enum NSLayoutConstraintOrientation : long { Horizontal, Vertical }

	public enum NSImageLoadStatus : ulong { Completed, Cancelled, InvalidData, UnexpectedEOF, ReadError }

	public enum NSSegmentSwitchTracking : ulong { SelectOne, SelectAny, Momentary }

	public enum NSTableViewColumnAutoresizingStyle : ulong { None = 0, Uniform, Sequential, ReverseSequential, LastColumnOnly, FirstColumnOnly }

	public enum NSScrollElasticity : long { Automatic, None, Allowed }

	public enum NSVisualEffectMaterial : long { AppearanceBased, Light, Dark, Titlebar }
}
