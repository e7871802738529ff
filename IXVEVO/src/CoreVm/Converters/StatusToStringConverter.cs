/*
 * Converts a composite status view model into a display string by delegating to a replaceable
 * status helper.
 */
using System;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.CoreVm.Converters
{
	public class StatusToStringConverter
	{
		private IStatusHelper _statusHelper = new StatusHelper();

		public IStatusHelper InternalStatusHelper
		{
			get
			{
				return _statusHelper;
			}

			set
			{
				_statusHelper = value;
			}
		}

		/// <summary>
		/// Any value that is not an ICompositeStatusVm yields an empty string.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter)
		{
			var text = "";


			if (value is ICompositeStatusVm)
			{
				var item = value as ICompositeStatusVm;
				text = _statusHelper.GetString(
					item.PrinterStatus,
					item.IoRef,
					item.AlertDetails,
					item.SupplyType
				);
				// Unknown and PrinterInitializing2 override the helper's result: blank while a
				// progress ring shows, otherwise the Unknown string.
				if (item.PrinterStatus == StatusType.Unknown ||
					item.PrinterStatus == StatusType.PrinterInitializing2)
				{
					if (item.ShowProgressRing)
					{
						text = string.Empty;
					}
					else
					{
						text = _statusHelper.GetString(StatusType.Unknown);
					}
				}				
			}

			return text;
		}

		/// <summary>
		/// Ignores its input and always returns a ready, associated status.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter)
		{
			return new CompositeStatusVm
			{
				PrinterStatus = StatusType.ReadyToPrint,
				IsAssociated = true,
				IsUpdOrEprintDriverInstalled = false,
			};
		}
	}
}
