/*
 * Holds one remote print job record: its identifiers, links, document and print settings, and a
 * bit-flag word that the storage class sets and tests through SetFlag and IsFlagSet. Properties
 * marked DataMember form the persisted contract. Those marked IgnoreDataMember and XmlIgnore are
 * left out of both serializers and exist only in memory.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using IXVEVO.Jarvis.DeviceSvcs.HpConnected;


namespace IXVEVO.HpConnected
{
	[DataContract]
	public class ConnectedRemoteJob : IConnectedRemoteJob
	{

		public ConnectedRemoteJob()
		{
		}

		/// <summary>
		/// True only when every bit of Bit is present in Mask. Mask 48 with Bit 16 gives true, Mask
		/// 48 with Bit 80 gives false, and Bit 0 always gives true.
		/// </summary>
		private bool BIT_SET( UInt32 Mask, UInt32 Bit )
		{
			return ( ( Mask & Bit ) == Bit );
		}

		/// <summary>
		/// Sets or clears the given bits and reports whether Flags actually changed. With Flags 16,
		/// SetFlag(32) makes 48 and returns true, while a second SetFlag(32) returns false.
		/// </summary>
		public bool SetFlag( UInt32 flag, bool bSet = true )
		{
			UInt32 savedFlags = this.Flags;
			if ( bSet )
				this.Flags |= flag;
			else
				this.Flags &= ~flag;
			return (this.Flags != savedFlags );
		}

		public bool IsFlagSet( UInt32 flag )
		{
			return BIT_SET( this.Flags, flag );
		}

		[DataMember]
		public UInt32 StatusID { get; set; }

		/// <summary>
		/// Assigned by the storage class from its running counter when the job is added, so any
		/// value the caller sets is overwritten.
		/// </summary>
		[DataMember]
		public UInt32 EntryID { get; set; }

		[DataMember]
		public string JobName { get; set; } = String.Empty;

		[DataMember]
		public int JobID { get; set; }


		[DataMember]
		public string PrinterMakeModel { get; set; } = String.Empty;

		[DataMember]
		public DateTime StartTime { get; set; } = DateTime.Now;
		[DataMember]
		public DateTime EndTime { get; set; } = DateTime.MinValue;

		[DataMember]
		public uint Flags { get; set; } = 16;

		[DataMember]
		public bool IsBorderless { get; set; }

		[IgnoreDataMember]
		[XmlIgnore]
		public float RollWidthInCm { get; set; }

		[IgnoreDataMember]
		[XmlIgnore]
		public bool IsDesignJet { get; set; }

		[DataMember]
		public string PrinterUuid { get; set; } = String.Empty;
		[DataMember]
		public string RemoteIppResourcePath { get; set; } = String.Empty;
		[DataMember]
		public string LocalFilePath { get; set; } = String.Empty;
		[DataMember]
		public string MimeType { get; set; } = String.Empty;

		[DataMember]
		public string DownloadLink{ get; set; } = String.Empty;

		/// <summary>
		/// Gets or sets the JobRetrievalLink.
		/// </summary>
		[DataMember]
		public string JobRetrievalLink { get; set; } = String.Empty;

		[DataMember]
		public string JobUriLink { get; set; } = String.Empty;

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
		public string ErrorCode { get; set; } = String.Empty;
		[IgnoreDataMember]
		[XmlIgnore]
		public string AutoMediaSize { get; set; } = String.Empty;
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
		public int OrientationRequested { get; set; } = 1;

		[DataMember]
		public uint PrintQuality { get; set; } = 1;

		[DataMember]
		public string PrintColorMode { get; set; } = String.Empty;

		[DataMember]
		public string PageRange { get; set; } = String.Empty;

		[DataMember]
		public int JobImpressions { get; set; } = 1;

		[DataMember]
		public string ReleaseIntent { get; set; } = String.Empty;


	}
}
