/*
 * Keeps a persisted list of remote print jobs: it loads the list from a named file in the local
 * storage folder, lets callers add, look up, flag, expire and reorder entries, and writes it back.
 * Load resets the object, copies the first restored instance over it, optionally clears entries,
 * sorts them and records the file's write time. Save serializes the whole object and refreshes
 * that time. NextEntryID is persisted with the entries, so EntryIDs keep rising across loads.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Storage;


namespace IXVEVO.HpConnected
{

	public sealed class ConnectedRemoteJobStorageOptions
	{
		public const UInt32 fSuppressUpdates = 0x0001;

		public const UInt32 fInitWithAllActivities = 0x0002;

		public const UInt32 fShowStatusID = 0x0004;

	}

	[DataContract]
	public class ConnectedRemoteJobStorage : IConnectedRemoteJobStorage
	{
		public ConnectedRemoteJobStorage()
		{
		}

		[DataMember]
		public UInt32 Flags { get; set; } = 0;

		[IgnoreDataMember]
		[XmlIgnore]
		public List<IConnectedRemoteJob> Entries
		{
			// Builds a new list on every read, so adding to or removing from the result leaves
			// JobEntries unchanged; the job objects themselves are shared.
			get
			{
				List<IConnectedRemoteJob> list = new List<IConnectedRemoteJob>();

				if (JobEntries != null)
				{
					foreach (ConnectedRemoteJob entry in JobEntries)
						list.Add(entry);
				}

				return list;
			}
		}
		[IgnoreDataMember]
		[XmlIgnore]
		public DateTime LastWriteTime { get; set; } = DateTime.MinValue;

		[DataMember]
		public UInt32 Version { get; set; } = 1;

		[DataMember]
		public String StorageFileName { get; set; } = String.Empty;

		[DataMember]
		public UInt32 NextEntryID { get; set; } = 1;
		[DataMember]
		public List<ConnectedRemoteJob> JobEntries { get; set; } = new List<ConnectedRemoteJob>();


		public void Copy( ConnectedRemoteJobStorage rhs )
		{
			this.LastWriteTime = rhs.LastWriteTime;
			this.Version = rhs.Version;
			this.StorageFileName = rhs.StorageFileName;
			this.NextEntryID = rhs.NextEntryID;
			this.Flags = rhs.Flags;
			// Takes the other object's list reference rather than copying it, so both objects
			// share the same entries afterward.
			this.JobEntries = rhs.JobEntries;
		}


		public void Reset()
		{
			this.LastWriteTime = DateTime.MinValue;
			this.Version = 1;
			this.StorageFileName = String.Empty;
			this.NextEntryID = 1;
			this.Flags = 0;
			this.JobEntries.Clear();
		}

		/// <summary>
		/// Only ConnectedRemoteJob instances are stored; any other implementation is ignored
		/// without error. After Reset, the first two adds get EntryIDs 1 and 2.
		/// </summary>
		public void AddEntry( IConnectedRemoteJob entry )
		{
			if (entry is ConnectedRemoteJob)
			{
				ConnectedRemoteJob e = entry as ConnectedRemoteJob;
				e.EntryID = NextEntryID++;
				this.JobEntries.Add( e );
			}
		}
		public IConnectedRemoteJob FindEntry( UInt32 entryID )
		{
			foreach ( ConnectedRemoteJob entry in this.JobEntries )
			{
				if ( entry.EntryID == entryID)
				{
					return entry;
				}
			}
			return null;
		}
		/// <summary>
		/// JobID is an int and jobID a uint, so both are widened to long for the comparison and a
		/// negative JobID never matches; the first match wins when JobIDs repeat.
		/// </summary>
		public IConnectedRemoteJob FindJobEntry( UInt32 jobID )
		{
			foreach ( ConnectedRemoteJob entry in this.JobEntries )
			{
				if (entry.JobID == jobID)
				{
					return entry;
				}
			}
			return null;
		}
		public void MarkEntriesAsSeenByUser()
		{
			this.SetFlagAllEntries( 16, false );
		}

		/// <summary>
		/// Returns false only when no entry has this EntryID; it returns true even if the flag was
		/// already in that state.
		/// </summary>
		private bool MarkEntry( UInt32 ID , UInt32 flag, bool state = true )
		{
			bool bRc = true;
			IConnectedRemoteJob entry = this.FindEntry(ID);
			if ( entry != null )
			{
				entry.SetFlag( flag, state );
			}
			else
			{
				bRc = false;
			}
			return bRc;
		}

		public bool MarkEntryAckedByUser( UInt32 ID )
		{
			return this.MarkEntry( ID, 32, true );
		}
		public bool MarkEntryHidden( UInt32 ID )
		{
			return this.MarkEntry( ID, 64, true );
		}

		bool BIT_SET( UInt32 Mask, UInt32 Bit )
		{
			return ( ( Mask & Bit ) == Bit );
		}
		public int CountFlaggedEntries( UInt32 flag )
		{
			int count = 0;
			foreach ( ConnectedRemoteJob job in this.JobEntries )
			{
				if ( BIT_SET( job.Flags, flag ) == true )
				{
					count++;
				}
			}
			return count;
		}

		public void SetFlagAllEntries( UInt32 flag, bool state )
		{
			foreach ( ConnectedRemoteJob entry in this.JobEntries )
			{
				// Entries whose JobID is 0 are skipped, so MarkEntriesAsSeenByUser leaves flag 16
				// on them.
				if ( entry.JobID != 0 )
				{
					entry.SetFlag( flag, state );
				}
			}
		}

		public bool IsFlagSet( UInt32 flag )
		{
			return BIT_SET( this.Flags, flag );
		}


		private void CheckForTestCases( bool bForce = false )
		{
			// Runs when forced or when the stored fInitWithAllActivities bit is set, and clears
			// that bit so the entries are wiped only once until the bit is set again.
			if ( bForce || BIT_SET( this.Flags, ConnectedRemoteJobStorageOptions.fInitWithAllActivities ) )
			{
				this.JobEntries.Clear();

				this.Flags &= ~ConnectedRemoteJobStorageOptions.fInitWithAllActivities;
			}
		}

		public bool RemoveExpiredJobs( UInt32 days = 7 )
		{
			bool bChanged = false;
			foreach ( IConnectedRemoteJob job in this.JobEntries )
			{
				// Days are truncated before comparing: with days 7, a job started 6.9 days ago
				// gives 6 and stays, while one started 7.2 days ago gives 7 and is flagged with
				// bit 1.
				if ( (int)( DateTime.Now - job.StartTime ).TotalDays >= days )
				{
					job.SetFlag( 1 );
					bChanged = true;
				}
			}
			// Removal happens after the loop because the list cannot change while it is
			// enumerated; entries that already carried bit 1 are removed too.
			if ( this.JobEntries.RemoveAll( i => i.IsFlagSet( 1 ) == true ) > 0 )
			{
				bChanged = true;
			}
			return bChanged;
		}

		public static async Task<String> GetDataFileName( IHPFileSystem fileSystem, bool bFullPath = false )
		{
			String filename = "ConnectedRemoteJobs.xml";
			if (bFullPath && fileSystem != null)
				filename = Path.Combine( ( await fileSystem.GetLocalStorageFolderAsync() ).FullPath, filename );
			return filename;
		}

		private async Task<DateTime> GetLastWriteTime( IHPFileSystem fileSystem )
		{
			DateTime dtWrite = DateTime.MinValue;
			// A write time before 1900 is reported as DateTime.MinValue, the same value returned
			// when the lookup throws.
			DateTime dtFileMissingCheck = new DateTime( 1900, 1, 1 );
			try
			{
				if ( String.IsNullOrEmpty( this.StorageFileName ) )
				{
					this.StorageFileName = await ConnectedRemoteJobStorage.GetDataFileName( fileSystem );
				}
				if ( this.StorageFileName.Length > 0 )
				{
					IHPFolder folder = await fileSystem.GetLocalStorageFolderAsync();
					IHPFile storageFile = await folder.GetFileAsync( this.StorageFileName, System.Threading.CancellationToken.None );
					dtWrite = storageFile.GetLastWriteTime();
					if ( dtWrite < dtFileMissingCheck )
						dtWrite = DateTime.MinValue;
				}
			}
			catch ( Exception )
			{
			}
			return dtWrite;
		}

		public async Task<bool> Load( IHPFileSystem fileSystem, bool bTestCase = false )
		{
			bool rc = false;
			if ( fileSystem != null )
			{
				String storageFileName = this.StorageFileName;
				// Reset clears the file name, so it is saved and put back to keep loading from the
				// same file.
				this.Reset();
				this.StorageFileName = storageFileName;
				// The result is true whenever a file system is given, even if nothing is restored
				// or an error is swallowed below.
				rc = true;

				try
				{
					if ( String.IsNullOrEmpty( this.StorageFileName ) )
					{
						this.StorageFileName = await ConnectedRemoteJobStorage.GetDataFileName( fileSystem );
					}

					ConnectedRemoteJobStorage dataStore = null;

					List<ConnectedRemoteJobStorage> dsList = new List<ConnectedRemoteJobStorage>();
					IHPFolder folder = await fileSystem.GetLocalStorageFolderAsync();

					try
					{
						dsList = await folder.Restore<ConnectedRemoteJobStorage>( this.StorageFileName );
					}
					catch ( Exception ) { }

					if ( dsList != null && dsList.Count > 0 )
						dataStore = dsList[0];

					//
					// IMPORTANT - overwrites all of our local storage variables
					//
					if ( dataStore != null )
						this.Copy( dataStore );

					// oder activities - new ones first.
					this.CheckForTestCases( bTestCase );
					this.ReorderJobEntries();

					this.LastWriteTime = await this.GetLastWriteTime( fileSystem );
				}
				catch ( Exception )
				{
				}
			}
			return rc;
		}

		public void ReorderJobEntries()
		{
			if ( this.JobEntries.Count > 0 )
			{
				// Entries with StatusID 30003 come first, then all others, each group newest
				// StartTime first. For example, 10:00 and 09:00 at 30003 and 11:00 elsewhere
				// become 10:00, 09:00, 11:00.
				var ReadyToPrint = this.JobEntries.FindAll( x => x.StatusID == 30003 ).OrderByDescending( x => x.StartTime ).Select( x => x ).ToList();
				var HistoryJob = this.JobEntries.FindAll( x => x.StatusID != 30003 ).OrderByDescending( x => x.StartTime ).Select( x => x ).ToList();
				this.JobEntries = ( ReadyToPrint != null ) ? ReadyToPrint.Concat( HistoryJob ).ToList() : ( ( HistoryJob != null ) ? HistoryJob.ToList() : null );

			}
		}

		public async Task<uint> Save( IHPFileSystem fileSystem )
		{
			if ( fileSystem == null )
				return 0;

			if ( String.IsNullOrEmpty( this.StorageFileName ) )
			{
				this.StorageFileName = await ConnectedRemoteJobStorage.GetDataFileName( fileSystem );
			}
			if ( this.StorageFileName.Length > 0 )
			{
				try
				{
					IHPFolder folder = await fileSystem.GetLocalStorageFolderAsync();
					await folder.SaveObject<ConnectedRemoteJobStorage>( this.StorageFileName, this );
					this.LastWriteTime = await this.GetLastWriteTime( fileSystem );
				}
				catch ( Exception )
				{
				}
			}
			// Returns the entry count even when writing failed, and 0 only when no file system is
			// given.
			return (uint)this.JobEntries.Count;
		}
	}
}
