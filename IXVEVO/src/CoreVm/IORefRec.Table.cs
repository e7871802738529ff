using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.CoreVm
{
	/// <summary>
	/// What the program knows of one alert (IORef): its text resources, severity, priority and
	/// buttons, read from the alert table IORefTable.json that ships with this assembly.
	/// </summary>
	public partial class IORefRec
	{
		public uint ioRef;
		public ProductStatusAlertIDEnum alertID;
		public string titleTextResID;
		public List<ResRec> summaryTextResIDs;
		public List<ResRec> fullTextResIDs;
		public AlertSeverity severity;
		public uint priority;
		public uint buttons;
		public availButtons primaryButton;
		public bool expandedView;
		public bool hasBeenRead;
		public string cartridgeListText;

		private static List<JObject> _table;

		private static List<JObject> Table
		{
			get
			{
				if (_table == null)
				{
					using (var reader = new StreamReader(typeof(IORefRec).Assembly.GetManifestResourceStream("IXVEVO.CoreVm.IORefTable.json")))
					{
						_table = JArray.Parse(reader.ReadToEnd()).Cast<JObject>().ToList();
					}
				}
				return _table;
			}
		}

		/// <summary>
		/// An IORef above 0 is looked up in the table; 0, -1, -2, … take the table's rows in order.
		/// One that the table does not hold leaves ioRef 0.
		/// </summary>
		public IORefRec(int ioRefOrNegIndex)
		{
			Reset();
			var row = ioRefOrNegIndex > 0
				? Table.FirstOrDefault(r => (int)r["ioRef"] == ioRefOrNegIndex)
				: -ioRefOrNegIndex < Table.Count ? Table[-ioRefOrNegIndex] : null;
			if (row != null)
			{
				JsonSerializer.CreateDefault().Populate(row.CreateReader(), this);
			}
		}

		public void Reset()
		{
			ioRef = 0;
			alertID = ProductStatusAlertIDEnum.NoID;
			titleTextResID = null;
			summaryTextResIDs = new List<ResRec>();
			fullTextResIDs = new List<ResRec>();
			severity = AlertSeverity.ePopupOnly;
			priority = 0;
			buttons = 0;
			primaryButton = availButtons.eNone;
			expandedView = false;
			hasBeenRead = false;
			cartridgeListText = string.Empty;
		}

		public string AlertIDString()
		{
			return alertID == ProductStatusAlertIDEnum.NoID ? string.Empty : alertID.ToString();
		}

		/// <summary>
		/// The status category of an alert id: the status of the same name, NoStatus for NoID.
		/// </summary>
		public static StatusType CategoryIDFromAlertID(ProductStatusAlertIDEnum alertID)
		{
			return alertID == ProductStatusAlertIDEnum.NoID ? StatusType.NoStatus : DeviceStatus.ToStatusType(alertID.ToString());
		}
	}
}
