/*
 * Holds the full description of one remote print job as a serializable implementation of
 * IConnectedRemoteJob. Members marked DataMember are persisted, while the link, status, error and
 * media-size members marked IgnoreDataMember and XmlIgnore stay out of both data-contract and XML
 * serialization. Two constructors fill a new record from another job through Copy, and SetFlag and
 * IsFlagSet treat Flags as a bit mask.
 */
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace IXVEVO.ExtensionsVm.RemotePrintAC
{
	[DataContract()]
	public class ConnectedRemoteJob : IConnectedRemoteJob
	{
		[DataMember]
		public string JobName { get; set; } = String.Empty;
		[DataMember]
		public string PrinterMakeModel { get; set; } = String.Empty;
		[DataMember]
		public DateTime StartTime { get; set; } = DateTime.Now;
		[DataMember]
		public DateTime EndTime { get; set; } = DateTime.MinValue;
		[DataMember]
		public uint Flags { get; set; } = 16u;
		[DataMember]
		public string PrinterUuid { get; set; } = String.Empty;
		[DataMember]
		public string RemoteIppResourcePath { get; set; } = String.Empty;
		[DataMember]
		public string LocalFilePath { get; set; } = String.Empty;
		[DataMember]
		public string MimeType { get; set; } = String.Empty;
		[DataMember]
		public string DownloadLink { get; set; } = String.Empty;
		[DataMember]
		public string JobRetrievalLink { get; set; } = String.Empty;  // From Cloud Printer, where they ask for the status of a job
		[DataMember]
		public string JobUriLink { get; set; } = String.Empty; // Link to information about the job in the onebox
		[DataMember]
		public string DocumentUri { get; set; } = String.Empty;
		[DataMember]
		public string DocumentName { get; set; } = String.Empty;
		[DataMember]
		public string DocFormat { get; set; } = String.Empty;
		[DataMember]
		public int Copies { get; set; } = 1;
		[DataMember]
		public string Media { get; set; } = String.Empty;
		[DataMember]
		public string MediaType { get; set; } = String.Empty;
		[DataMember]
		public string MediaSource { get; set; } = String.Empty;
		[DataMember]
		public string Sides { get; set; } = String.Empty;
		[DataMember]
		public int OrientationRequested { get; set; } = 1;  // 1 = portrait, 2 = landscape
		[DataMember]
		public uint PrintQuality { get; set; } = 1;    // 1 highQuality, 2 Normal, 3 draft
		[DataMember]
		public string PrintColorMode { get; set; } = String.Empty;
		[DataMember]
		public string PageRange { get; set; } = String.Empty;
		[DataMember]
		public int JobImpressions { get; set; } = 1;
		[DataMember]
		public string ReleaseIntent { get; set; } = String.Empty;

		// These are set by the onebox, not ConnectedSvcs
		[IgnoreDataMember]
		[XmlIgnore]
		public string UploadLink { get; set; } = String.Empty;

		[IgnoreDataMember]
		[XmlIgnore]
		public string StorageLink { get; set; } = String.Empty;
		[IgnoreDataMember]
		[XmlIgnore]
		public string RenderToPrintLink { get; set; } = String.Empty;

		[IgnoreDataMember]
		[XmlIgnore]
		public string RenderToPdfLink { get; set; } = String.Empty;
		[IgnoreDataMember]
		[XmlIgnore]
		public string JobLink { get; set; } = String.Empty;
		[IgnoreDataMember]
		[XmlIgnore]
		public string Status { get; set; } = String.Empty;
		[IgnoreDataMember]
		[XmlIgnore]
		public string ErrorCode { get; set; } = string.Empty;

		[IgnoreDataMember]
		[XmlIgnore]
		public string AutoMediaSize { get; set; } = string.Empty;

		public ConnectedRemoteJob() { }

		/// <summary>
		/// Copies member by member from any IConnectedRemoteJob, including members that are not
		/// serialized; JobImpressions, ErrorCode, AutoMediaSize, RollWidthInCm and IsDesignJet are
		/// not copied and keep their initial values. A null rec throws when StatusID is read.
		/// </summary>
		private void Copy(IConnectedRemoteJob rec)
		{
			StatusID = rec.StatusID;
			EntryID = rec.EntryID;
			JobID = rec.JobID;
			JobName = rec.JobName;
			PrinterMakeModel = rec.PrinterMakeModel;
			StartTime = rec.StartTime;
			EndTime = rec.EndTime;
			Flags = rec.Flags;
			PrinterUuid = rec.PrinterUuid;
			RemoteIppResourcePath = rec.RemoteIppResourcePath;
			LocalFilePath = rec.LocalFilePath;
			MimeType = rec.MimeType;
			DownloadLink = rec.DownloadLink;
			JobRetrievalLink = rec.JobRetrievalLink;
			JobUriLink = rec.JobUriLink;
			DocumentUri = rec.DocumentUri;
			DocumentName = rec.DocumentName;
			DocFormat = rec.DocFormat;
			IsBorderless = rec.IsBorderless;
			Copies = rec.Copies;
			Media = rec.Media;
			MediaType = rec.MediaType;
			MediaSource = rec.MediaSource;
			Sides = rec.Sides;
			OrientationRequested = rec.OrientationRequested;
			PrintQuality = rec.PrintQuality;
			PrintColorMode = rec.PrintColorMode;
			PageRange = rec.PageRange;
			ReleaseIntent = rec.ReleaseIntent;
			UploadLink = rec.UploadLink;
			StorageLink = rec.StorageLink;
			RenderToPrintLink = rec.RenderToPrintLink;
			RenderToPdfLink = rec.RenderToPdfLink;
			JobLink = rec.JobLink;
			Status = rec.Status;
		}

		public ConnectedRemoteJob(IConnectedRemoteJob rec)
		{
			Copy(rec);
		}

		/// <summary>
		/// Hands the RemoteJobRec to the same Copy, which takes an IConnectedRemoteJob.
		/// </summary>
		public ConnectedRemoteJob(RemoteJobRec rec)
		{
			Copy(rec);
		}

		private bool BIT_SET(uint Mask, uint Bit)
		{
			return ((Mask & Bit) == Bit);
		}

		/// <summary>
		/// Sets or clears every bit of flag and reports whether Flags changed: from 16, SetFlag(1)
		/// gives 17 and true, repeating it gives false, and SetFlag(1, false) returns Flags to 16
		/// and gives true.
		/// </summary>
		public bool SetFlag(uint flag, bool bSet = true)
		{
			uint save_flags = Flags;
			if (bSet)
			{
				Flags |= (flag);
			}
			else
			{
				Flags &= ~(flag);
			}
			return (Flags != save_flags);
		}

		/// <summary>
		/// True only when all bits of flag are set, so a mask of 0 is always true.
		/// </summary>
		public bool IsFlagSet(uint flag)
		{
			return BIT_SET(Flags, flag);
		}

		/// <summary>
		/// Status code the activity view maps to texts, icons and buttons.
		/// </summary>
		[DataMember]
		public uint StatusID { get; set; }

		[DataMember]
		public uint EntryID { get; set; }

		[DataMember]
		public int JobID { get; set; }

		[DataMember]
		public bool IsBorderless { get; set; }


		/// <summary>
		/// Neither persisted nor copied, so it reads 0 on a record built by deserialization or by
		/// Copy.
		/// </summary>
		[IgnoreDataMember]
		[XmlIgnore]
		public float RollWidthInCm { get; set; }

		[IgnoreDataMember]
		[XmlIgnore]
		public bool IsDesignJet { get; set; }
	}
}
