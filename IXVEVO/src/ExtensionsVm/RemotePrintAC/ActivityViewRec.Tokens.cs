namespace IXVEVO.ExtensionsVm.RemotePrintAC
{
	public partial class ActivityViewRec
	{
		/// <summary>
		/// Status ids of a row (the keys of StatusIconMap and StatusButtons) and the bits of
		/// DisplayFlags.
		/// </summary>
		public enum XmlTokenValue : uint
		{
			eXK_ACTIVITY_CENTER_STATUS_PROCESSING = 30003,
			eXK_ACTIVITY_CENTER_STATUS_COMPLETED = 30004,
			// Shown as "status unknown"; the job is asked for again on the next update.
			eXK_ACTIVITY_CENTER_STATUS_VALIDATING = 30005,
			eXK_ACTIVITY_CENTER_STATUS_CANCELLED = 30009,

			eXK_ACTIVITY_CENTER_FLAGS_UNREAD_NOTIFICATION = eHasBeenRead,
			eXK_ACTIVITY_CENTER_FLAGS_SELECTED_NOTIFICATION = eIsSelected,
			eXK_ACTIVITY_CENTER_FLAGS_MOUSE_OVER = eShowClearGlyph
		}

		/// <summary>
		/// Button masks of StatusButtons: bit 1 cancel, bit 2 clear.
		/// </summary>
		public enum StatusButton : uint
		{
			eStatusButtonNone = 0,
			eStatusButtonCancel = 1
		}
	}
}
