/*
 * Keeps a persisted list of remote print jobs, hands out entry IDs, tracks per-entry and
 * storage-level flag bits, and saves or restores the whole list as one XML object in local app
 * storage. Load resets the object, restores the first stored instance and copies it in, optionally
 * swaps in canned jobs, resets out-of-range statuses to SEND_STARTING, reorders entries, then
 * records the file's timestamp. Save writes the object back and refreshes that timestamp, and both
 * swallow storage exceptions. RemoteJobRec supplies a read-only table of canned job records that
 * test loading wraps into stored entries.
 */
using IXVEVO.HpConnected;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Storage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace IXVEVO.ExtensionsVm.RemotePrintAC
{
    [DataContract]
    public partial class ConnectedRemoteJobStorage : IConnectedRemoteJobStorage
    {
        [DataMember]
        public uint Version { get; set; } = 1;

        [DataMember]
        public string StorageFileName { get; set; } = string.Empty;

        /// <summary>
        /// Not serialized; it is filled from the data file's timestamp after Load or Save, and
        /// stays MinValue when the file is missing or unreadable.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public System.DateTime LastWriteTime { get; set; } = System.DateTime.MinValue;

        /// <summary>
        /// Next ID that AddEntry hands out; it starts at 1, so AddEntry never assigns 0, and Reset
        /// is the only method here that winds it back.
        /// </summary>
        [DataMember]
        public uint NextEntryID { get; set; } = 1;

        /// <summary>
        /// Storage-level bit flags, checked by IsFlagSet; the USE_TEST_DATA bit is cleared once
        /// canned data has been loaded.
        /// </summary>
        [DataMember]
        public uint Flags { get; set; } = 0;

        [DataMember]
        public List<ConnectedRemoteJob> JobEntries { get; set; } = new List<ConnectedRemoteJob>();

        /// <summary>
        /// Read-only view typed as the interface; each get builds a new list, so adding or removing
        /// items in it leaves JobEntries unchanged, while the entries themselves are the same
        /// objects.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public List<IConnectedRemoteJob> Entries
        {
            get
            {
                List<IConnectedRemoteJob> result = new List<IConnectedRemoteJob>();
                foreach (ConnectedRemoteJob entry in JobEntries)
                {
                    result.Add(entry);
                }
                return result;
            }
        }

        public ConnectedRemoteJobStorage()
        {
        }

        /// <summary>
        /// Assigns the list reference rather than copying items, so after Load both this object and
        /// the restored instance refer to the same JobEntries list.
        /// </summary>
        public void Copy(ConnectedRemoteJobStorage rhs)
        {
            this.LastWriteTime = rhs.LastWriteTime;
            this.Version = rhs.Version;
            this.StorageFileName = rhs.StorageFileName;
            this.NextEntryID = rhs.NextEntryID;
            this.Flags = rhs.Flags;
            this.JobEntries = rhs.JobEntries;
        }

        /// <summary>
        /// Returns every field to its initial value; the list is cleared in place, so any other
        /// holder of the same list reference also sees it emptied.
        /// </summary>
        public void Reset()
        {
            this.LastWriteTime = System.DateTime.MinValue;
            this.Version = 1;
            this.StorageFileName = string.Empty;
            this.NextEntryID = 1;
            this.Flags = (uint)ConnectedRemoteJobStorageFlags.NONE;
            this.JobEntries.Clear();
        }

        /// <summary>
        /// Wraps the given job in a new ConnectedRemoteJob and stamps the next entry ID on it, so
        /// callers keep their own object and IDs keep rising, e.g. with NextEntryID 4 the entry
        /// gets 4 and the counter becomes 5. Null input is ignored without consuming an ID.
        /// </summary>
        public void AddEntry(IConnectedRemoteJob entry)
        {
            if (entry != null)
            {
                ConnectedRemoteJob cJEntry = new ConnectedRemoteJob(entry);
                cJEntry.EntryID = NextEntryID++;
                JobEntries.Add(cJEntry);
            }
        }

        /// <summary>
        /// Linear search by the storage-assigned entry ID; returns the first match, or null when no
        /// entry has that ID.
        /// </summary>
        public IConnectedRemoteJob FindEntry(uint entryID)
        {
            foreach (ConnectedRemoteJob iter in JobEntries)
            {
                if (iter.EntryID == entryID)
                {
                    return iter;
                }
            }
            return default;
        }

        /// <summary>
        /// Same linear search keyed on the job's own JobID instead; with duplicate JobIDs the
        /// earliest entry in list order wins.
        /// </summary>
        public IConnectedRemoteJob FindJobEntry(uint jobID)
        {
            foreach (ConnectedRemoteJob iter in JobEntries)
            {
                if (iter.JobID == jobID)
                {
                    return iter;
                }
            }
            return default;
        }

        /// <summary>
        /// Goes through SetFlagAllEntries, so entries whose JobID is 0 are left unchanged.
        /// </summary>
        public void MarkEntriesAsSeenByUser()
        {
            this.SetFlagAllEntries((uint)RemoteJobRecFlags.SEEN_BY_USER, false);
        }

        /// <summary>
        /// Sets or clears a flag on the entry found by entry ID; returns false only when no entry
        /// has that ID, leaving everything unchanged.
        /// </summary>
        private bool MarkEntry(uint ID, uint flag, bool state = true)
        {
            bool bResult = true;
            IConnectedRemoteJob iter = FindEntry(ID);
            if (iter != null)
            {
                iter.SetFlag(flag, state);
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        public bool MarkEntryAckedByUser(uint ID)
        {
            return MarkEntry(ID, (uint)RemoteJobRecFlags.ACKED_BY_USER);
        }

        public bool MarkEntryHidden(uint ID)
        {
            return MarkEntry(ID, (uint)RemoteJobRecFlags.HIDDEN);
        }

        /// <summary>
        /// True only when every bit of Bit is set in Mask: Mask 0b0110 with Bit 0b0010 gives true,
        /// with Bit 0b0011 gives false. A Bit of 0 always yields true.
        /// </summary>
        private bool BIT_SET(uint Mask, uint Bit)
        {
            return ((Mask & Bit) == Bit);
        }

        /// <summary>
        /// Counts entries whose Flags contain all bits of the given flag, so passing 0 counts every
        /// entry.
        /// </summary>
        public int CountFlaggedEntries(uint flag)
        {
            int nResult = 0;
            foreach (ConnectedRemoteJob iter in JobEntries)
            {
                if (BIT_SET(iter.Flags, flag))
                {
                    ++nResult;
                }
            }
            return nResult;
        }

        /// <summary>
        /// Entries with JobID 0 are skipped and keep their flags.
        /// </summary>
        public void SetFlagAllEntries(uint flag, bool state)
        {
            foreach (ConnectedRemoteJob iter in JobEntries)
            {
                if (iter.JobID != 0)
                {
                    iter.SetFlag(flag, state);
                }
            }
        }

        /// <summary>
        /// Tests the storage-level Flags, not any entry's flags.
        /// </summary>
        public bool IsFlagSet(uint flag)
        {
            bool rc = BIT_SET(Flags, flag);
            return rc;
        }

        /// <summary>
        /// When forced, or when the stored USE_TEST_DATA bit is set, this replaces all entries with
        /// wrapped copies of the canned records. NextEntryID is not reset, so the new IDs continue
        /// from the old counter.
        /// </summary>
        private void CheckForTestCases(bool bForce = false)
        {
            // Test Data?
            if (bForce || BIT_SET(Flags, (uint)ConnectedRemoteJobStorageFlags.USE_TEST_DATA))
            {
                // Cleared in place, so a list shared through Copy is emptied as well.
                JobEntries.Clear();
                foreach (RemoteJobRec iter in RemoteJobRec.RemoteJobData)
                {
                    ConnectedRemoteJob cjTest = new ConnectedRemoteJob(iter);
                    // AddEntry wraps cjTest again and assigns the entry ID, so each canned record
                    // gets a fresh ID here.
                    AddEntry(cjTest);
                }
                // Clearing the bit means the next Save persists real entries and a later Load does
                // not reload test data unless forced.
                Flags &= ~(uint)ConnectedRemoteJobStorageFlags.USE_TEST_DATA;
            }
            // Runs whether or not test data was loaded: any status above IPP_SUCCESS or at or
            // below IPP_EXPIRED is put back to SEND_STARTING, which also places it in the first
            // group of ReorderJobEntries.
            foreach (ConnectedRemoteJob iter in JobEntries)
            {
                if (iter.StatusID > (int)RemoteJobStatusIDs.IPP_SUCCESS ||
                    iter.StatusID <= (int)RemoteJobStatusIDs.IPP_EXPIRED)
                {
                    iter.StatusID = (int)RemoteJobStatusIDs.SEND_STARTING;
                }
            }
        }

        /// <summary>
        /// Age is whole days truncated toward zero, so with the default 7 a job 6.9 days old stays
        /// and one 7.0 days old is marked and removed. Returns true if any entry was marked here or
        /// any already-marked entry was removed.
        /// </summary>
        public bool RemoveExpiredJobs(uint days = 7)
        {
            bool rc = false;
            foreach (ConnectedRemoteJob iter in JobEntries)
            {
                // Local current time is compared with StartTime; it is read on each pass, so
                // entries are checked against slightly different moments.
                System.DateTime dtNow = System.DateTime.Now;
                System.TimeSpan tsDiff = dtNow - iter.StartTime;
                if ((int)tsDiff.TotalDays >= days)
                {
                    iter.SetFlag((uint)RemoteJobRecFlags.MARKED_FOR_REMOVAL, true);
                    rc = true;
                }
            }
            // Removes every entry carrying MARKED_FOR_REMOVAL, including ones marked before this
            // call, not just those aged out above.
            int nRemoved = JobEntries.RemoveAll(i => i.IsFlagSet((uint)RemoteJobRecFlags.MARKED_FOR_REMOVAL));
            return (rc || nRemoved > 0);
        }

        /// <summary>
        /// Returns the bare file name unless a full path is asked for and a file system is given,
        /// in which case it is joined with the local storage folder path.
        /// </summary>
        public static async Task<string> GetDataFileName(IHPFileSystem fileSystem, bool bFullPath = false)
        {
            string fileName = "ConnectedRemoteJobs.xml";
            if (bFullPath && fileSystem != null)
            {
                IHPFolder folder = await fileSystem.GetLocalStorageFolderAsync();
                fileName = System.IO.Path.Combine(folder.Path, fileName);
            }
            return fileName;
        }

        /// <summary>
        /// Reads the data file's last-write time, using the bare file name relative to the local
        /// storage folder. Any exception, including a null fileSystem, is swallowed and MinValue is
        /// returned.
        /// </summary>
        private async Task<System.DateTime> GetLastWriteTime(IHPFileSystem fileSystem)
        {
            System.DateTime dtResult = System.DateTime.MinValue;
            System.DateTime dtFileMissingCheck = new System.DateTime(1900, 1, 1);

            try
            {

                if (string.IsNullOrEmpty(StorageFileName))
                {
                    StorageFileName = await GetDataFileName(fileSystem);
                }
                if (StorageFileName.Length > 0)
                {
                    IHPFolder folder = await fileSystem.GetLocalStorageFolderAsync();
                    string fileName = System.IO.Path.Combine(folder.Path, StorageFileName);
                    IHPFile file = await folder.GetFileAsync(StorageFileName);

                    // A missing file leaves the MinValue default in place.
                    dtResult = (file != null) ? (file.GetLastWriteTime()) : (dtResult);

                    // Anything before 1900-01-01 counts as no valid timestamp and is normalized to
                    // MinValue, so callers need to test only one sentinel.
                    if (dtResult < dtFileMissingCheck)
                    {
                        // file missing or time stamp not properly set
                        dtResult = System.DateTime.MinValue;
                    }
                }
            }
            catch (Exception)
            {
            }
            return dtResult;
        }

        /// <summary>
        /// Returns false only for a null file system; otherwise it returns true even when nothing
        /// could be restored, leaving an empty reset list plus whatever CheckForTestCases adds.
        /// </summary>
        public async Task<bool> Load(IHPFileSystem fileSystem, bool bTestCase = false)
        {
            if (fileSystem == null)
            {
                return false;
            }
            // StorageFileName is saved around Reset so a custom file name survives the reset and
            // is used for the restore.
            string storageFileName = StorageFileName;
            Reset();
            StorageFileName = storageFileName;
            try
            {
                if (string.IsNullOrEmpty(StorageFileName))
                {
                    StorageFileName = await GetDataFileName(fileSystem);
                }
                ConnectedRemoteJobStorage cSettings = null;
                List<ConnectedRemoteJobStorage> dsList = new List<ConnectedRemoteJobStorage>();
                IHPFolder folder = await fileSystem.GetLocalStorageFolderAsync();
                try
                {
                    // A restore failure is swallowed and leaves the empty list, so loading
                    // continues with reset defaults.
                    dsList = await folder.Restore<ConnectedRemoteJobStorage>(StorageFileName);
                }
                catch (Exception)
                {
                }
                if (dsList != null && dsList.Count > 0)
                {
                    // Only the first restored instance is used; further ones are ignored.
                    cSettings = dsList[0];
                }
                if (cSettings != null)
                {
                    // Copy also takes StorageFileName and Flags from the stored data, so the
                    // stored USE_TEST_DATA bit is what CheckForTestCases sees next.
                    Copy(cSettings);
                }
                // Status normalization must come before reordering, because resetting a status to
                // SEND_STARTING moves that entry into the first group.
                CheckForTestCases(bTestCase);
                ReorderJobEntries();
                // Timestamp is read last so it reflects the file after a completed load.
                LastWriteTime = await GetLastWriteTime(fileSystem);
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Puts SEND_STARTING entries first and all others after, each group newest StartTime
        /// first. E.g. A (SEND_STARTING, 5 minutes ago), B (IPP_SUCCESS, 1 day ago) and C
        /// (SEND_STARTING, now) end up as C, A, B.
        /// </summary>
        public void ReorderJobEntries()
        {
           if(JobEntries.Count>0)
            {
                // OrderByDescending is a stable sort, so entries with equal StartTime keep their
                // prior relative order.
                var inprogress = JobEntries.FindAll(x => x.StatusID == (uint)RemoteJobStatusIDs.SEND_STARTING).OrderByDescending(x => x.StartTime).Select(x => x).ToList();
                var rest = JobEntries.FindAll(x => x.StatusID != (uint)RemoteJobStatusIDs.SEND_STARTING).OrderByDescending(x => x.StartTime).Select(x => x).ToList();

                if (inprogress != null && rest != null)
                {
                    // Replaces JobEntries with a new list, so any list shared through Copy no
                    // longer tracks this object.
                    JobEntries = inprogress.Concat(rest).ToList();
                }
                else if (inprogress == null)
                {
                    JobEntries = rest.ToList();
                }
            }
        }

        // Returns the number of entries in the Jar
        public async Task<uint> Save(IHPFileSystem fileSystem)
        {
            // A null file system returns 0 without writing, which callers cannot tell apart from a
            // successful save of an empty list.
            if (fileSystem == null)
            {
                return 0;
            }
            if (string.IsNullOrEmpty(StorageFileName))
            {
                StorageFileName = await GetDataFileName(fileSystem);
            }
            if (StorageFileName.Length > 0)
            {
                try
                {
                    IHPFolder folder = await fileSystem.GetLocalStorageFolderAsync();
                    // Serializes this whole object under StorageFileName in the local storage
                    // folder; any failure is swallowed and LastWriteTime keeps its old value.
                    await folder.SaveObject(StorageFileName, this);
                    LastWriteTime = await GetLastWriteTime(fileSystem);
                }
                catch (Exception)
                {
                }
            }
            // Returns the in-memory count whether or not the write succeeded.
            return (uint)JobEntries.Count;
        }
    }



    /// <summary>
    /// Plain job record used for the canned table and as a source for stored entries; its flag
    /// methods do not touch Flags.
    /// </summary>
    public class RemoteJobRec : IConnectedRemoteJob
    {
        /////////////////////////////////////////
        // This is a table of canned default remote job records
        public static readonly IList<RemoteJobRec> RemoteJobData;

        /// <summary>
        /// Always returns false and ignores the arguments, so Flags changes only through the
        /// property setter.
        /// </summary>
        public bool SetFlag(uint flag, bool bSet)
        {
            return false;
        }

        /// <summary>
        /// Always reports false regardless of Flags.
        /// </summary>
        public bool IsFlagSet(uint flag)
        {
            return false;
        }

        public uint StatusID { set; get; }

        public uint EntryID { get; set; }

        public int JobID { set; get; }

        public string JobName { set; get; } = string.Empty;

        public string PrinterMakeModel { set; get; } = string.Empty;

        public DateTime StartTime { set; get; } = DateTime.Now;

        public DateTime EndTime { set; get; } = DateTime.MinValue;

        /// <summary>
        /// New records default to SEEN_BY_USER; every canned record overrides this with 0.
        /// </summary>
        public uint Flags { set; get; } = (uint)RemoteJobRecFlags.SEEN_BY_USER;

        public string PrinterUuid { set; get; } = string.Empty;

        public string RemoteIppResourcePath { set; get; } = string.Empty;
        public string LocalFilePath { set; get; } = string.Empty;
        public string MimeType { set; get; } = string.Empty;
        public string DownloadLink { set; get; } = string.Empty;
        public string JobRetrievalLink { set; get; } = string.Empty;
        public string JobUriLink { set; get; } = string.Empty;
        public string DocumentUri { set; get; } = string.Empty;
        public string DocumentName { set; get; } = string.Empty;
        public string DocFormat { set; get; } = string.Empty;
        public bool IsBorderless { set; get; }
        public int Copies { set; get; } = 1;
        public string Media { set; get; } = string.Empty;
        public string MediaType { set; get; } = string.Empty;
        public string MediaSource { set; get; } = string.Empty;
        public string Sides { set; get; } = string.Empty;
        public int OrientationRequested { set; get; } = 1;
        public uint PrintQuality { set; get; } = 1;
        public string PrintColorMode { set; get; } = string.Empty;
        public string PageRange { set; get; } = string.Empty;
        public string UploadLink { set; get; } = string.Empty;
        public string StorageLink { set; get; } = string.Empty;
        public string RenderToPrintLink { set; get; } = string.Empty;
        public string RenderToPdfLink { set; get; } = string.Empty;
        public string JobLink { set; get; } = string.Empty;
        public string Status { set; get; } = string.Empty;
        public string ErrorCode { set; get; } = string.Empty;
        public string AutoMediaSize { set; get; } = string.Empty;
        public int JobImpressions { set; get; } = 1;
        public float RollWidthInCm { set; get; }
        public string ReleaseIntent { set; get; } = string.Empty;
        public bool IsDesignJet { set; get; }
        #region STATIC


        /// <summary>
        /// Builds the nine canned records once, at class initialization; their StartTime values are
        /// offsets from that moment, so ages keep growing for as long as the process runs.
        /// </summary>
        static RemoteJobRec()
        {
            var data = new List<RemoteJobRec>();
            data.Add(new RemoteJobRec
            {
                StatusID = (uint)RemoteJobStatusIDs.IPP_SUCCESS,
                PrinterMakeModel = "IXVEVO OfficeJet Pro 7730 series",
                StartTime = DateTime.Now.AddDays(-1),
                Flags = 0,
                DocumentName = "Today Minus One Days.pdf",
            });
            data.Add(new RemoteJobRec
            {
                StatusID = (uint)RemoteJobStatusIDs.EMAIL_STARTED,
                PrinterMakeModel = "IXVEVO OfficeJet Pro 7730 series",
                StartTime = DateTime.Now.AddDays(-2),
                Flags = 0,
                DocumentName = "Now Minus Two Days.pdf",
            });
            // This record and the next share a JobID of 1 and differ mainly in StartTime, which
            // gives two SEND_STARTING entries for ReorderJobEntries to order.
            data.Add(new RemoteJobRec
            {
                StatusID = (uint)RemoteJobStatusIDs.SEND_STARTING,
                StartTime = DateTime.Now.AddMinutes(-5),
                Flags = 0,
                DocumentName = "Now Minus Five Minutes.pdf",
                PrinterUuid = "41ccd067-d67d-5927-a5cd-32f4072b1bf7",
                PrinterMakeModel = "ENVY 5000 All-in-One Printer series",
                RemoteIppResourcePath = "https://ipp.stage.example/avatar/v1/AQAAAAFjLEz6jAAAAAERgLwj/ipp/print",
                LocalFilePath = @"C:\Users\testuser\AppData\Local\Packages\AD2F1837.HPPrinterControl_v10z8vjag6ke6\TempState\t3.docx",
                MimeType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                DownloadLink = "https://storage.stage.example/57986251-2e48-1a2d-9e43-6afa0b0a16d10/7140f21e-d248-11e8-861e-f3869b26b091?X-Amz-Algorithm=AWS4-HMAC-SHA256&amp;X-Amz-Date=20181017T200841Z&amp;X-Amz-SignedHeaders=host&amp;X-Amz-Expires=3599&amp;X-Amz-Credential=ACCESS_KEY_PLACEHOLDER%2F20181017%2Fus-west-2%2Fs3%2Faws4_request&amp;X-Amz-Signature=SIGNATURE_PLACEHOLDER</DownloadLink",
                JobRetrievalLink = "https://storage.stage.example/57986251-6e68-4a4d-9e43-3afa0b0a16d9/75beb297-d248-11e8-a553-57cfdbf77ba3?X-Amz-Algorithm=AWS4-HMAC-SHA256&amp;X-Amz-Date=20181017T200849Z&amp;X-Amz-SignedHeaders=host&amp;X-Amz-Expires=86399&amp;X-Amz-Credential=ACCESS_KEY_PLACEHOLDER%2F20181017%2Fus-west-2%2Fs3%2Faws4_request&amp;X-Amz-Signature=SIGNATURE_PLACEHOLDER</JobRetrievalLink",
                JobID = 1,
                IsBorderless = false,
                Copies = 1,
                Media = "na_letter_8.5x11in",
                MediaType = "stationery",
                MediaSource = "main",
                Sides = "one-sided",
                OrientationRequested = (int)IppOrientation.LANDSCAPE,
                PrintQuality = (uint)IppPrintQuality.NORMAL,
                PrintColorMode = "auto",
                PageRange = "",
            });
            data.Add(new RemoteJobRec
            {
                StatusID = (uint)RemoteJobStatusIDs.SEND_STARTING,
                StartTime = DateTime.Now,
                Flags = 0,
                DocumentName = "Now.pdf",
                PrinterUuid = "41ccd067-d67d-5927-a5cd-32f4072b1bf7",
                PrinterMakeModel = "ENVY 5000 All-in-One Printer series",
                RemoteIppResourcePath = "https://ipp.stage.example/avatar/v1/AQAAAAFjLEz6jAAAAAERgLwj/ipp/print",
                LocalFilePath = @"C:\Users\testuser\AppData\Local\Packages\AD2F1837.HPPrinterControl_v10z8vjag6ke6\TempState\t3.docx",
                MimeType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                DownloadLink = "https://storage.stage.example/57986251-2e48-1a2d-9e43-6afa0b0a16d10/7140f21e-d248-11e8-861e-f3869b26b091?X-Amz-Algorithm=AWS4-HMAC-SHA256&amp;X-Amz-Date=20181017T200841Z&amp;X-Amz-SignedHeaders=host&amp;X-Amz-Expires=3599&amp;X-Amz-Credential=ACCESS_KEY_PLACEHOLDER%2F20181017%2Fus-west-2%2Fs3%2Faws4_request&amp;X-Amz-Signature=SIGNATURE_PLACEHOLDER</DownloadLink",
                JobRetrievalLink = "https://storage.stage.example/57986251-6e68-4a4d-9e43-3afa0b0a16d9/75beb297-d248-11e8-a553-57cfdbf77ba3?X-Amz-Algorithm=AWS4-HMAC-SHA256&amp;X-Amz-Date=20181017T200849Z&amp;X-Amz-SignedHeaders=host&amp;X-Amz-Expires=86399&amp;X-Amz-Credential=ACCESS_KEY_PLACEHOLDER%2F20181017%2Fus-west-2%2Fs3%2Faws4_request&amp;X-Amz-Signature=SIGNATURE_PLACEHOLDER</JobRetrievalLink",
                JobID = 1,
                IsBorderless = false,
                Copies = 1,
                Media = "na_letter_8.5x11in",
                MediaType = "stationery",
                MediaSource = "main",
                Sides = "one-sided",
                OrientationRequested = (int)IppOrientation.LANDSCAPE,
                PrintQuality = (uint)IppPrintQuality.NORMAL,
                PrintColorMode = "auto",
                PageRange = "",
            });
            data.Add(new RemoteJobRec
            {
                StatusID = (uint)RemoteJobStatusIDs.EMAIL_ERROR,
                PrinterMakeModel = "IXVEVO OfficeJet Pro 7730 series",
                StartTime = DateTime.Now.AddDays(-3),
                Flags = 0,
                DocumentName = "Now Minus Three Days.jpg",
            });
            data.Add(new RemoteJobRec
            {
                StatusID = (uint)RemoteJobStatusIDs.EMAIL_CANCELED,
                PrinterMakeModel = "IXVEVO OfficeJet Pro 7730 series",
                StartTime = DateTime.Now.AddDays(-4),
                Flags = 0,
                DocumentName = "Now Minus Four Days.jpg",
            });
            data.Add(new RemoteJobRec
            {
                StatusID = (uint)RemoteJobStatusIDs.EMAIL_CONNECTED,
                PrinterMakeModel = "IXVEVO OfficeJet Pro 7730 series",
                StartTime = DateTime.Now.AddDays(-5),
                Flags = 0,
                DocumentName = "Now Minus Five Days.pdf",
            });
            data.Add(new RemoteJobRec
            {
                StatusID = (uint)RemoteJobStatusIDs.EMAIL_OUTOFPAPER,
                PrinterMakeModel = "IXVEVO OfficeJet Pro 7730 series",
                StartTime = DateTime.Now.AddDays(-6),
                Flags = 0,
                DocumentName = "Now Minus Six Days.jpg",
            });
            data.Add(new RemoteJobRec
            {
                StatusID = (uint)RemoteJobStatusIDs.EMAIL_OUTOFINK,
                PrinterMakeModel = "IXVEVO OfficeJet Pro 7730 series",
                StartTime = DateTime.Now.AddDays(-7),
                Flags = 0,
                DocumentName = "Now Minus Seven Days.pdf",
            });
            // Wrapped read-only so callers cannot add or remove canned records, though the records
            // themselves remain mutable.
            RemoteJobData = new ReadOnlyCollection<RemoteJobRec>(data);
        }

        /// <summary>
        /// Returns the position of the first canned record with the given status, or -1 when none
        /// has it.
        /// </summary>
        public static int FindIndex(int statusID)
        {
            int nIndex = 0;
            foreach (RemoteJobRec job in RemoteJobData)
            {
                if (job.StatusID == statusID)
                {
                    return nIndex;
                }
                ++nIndex;
            }
            return -1;
        }

        #endregion


        public RemoteJobRec()
        {
        }

        /// <summary>
        /// A positive argument is a status ID resolved by FindIndex; zero or negative is an index
        /// negated, e.g. -2 picks index 2, the SEND_STARTING record from five minutes back. A
        /// positive SEND_STARTING picks that same record, since FindIndex takes the first match.
        /// </summary>
        public RemoteJobRec(int refIDOrNegIndex)
        {
            int nRefID = 0;

            if (refIDOrNegIndex > 0)
            {
                nRefID = FindIndex(refIDOrNegIndex);
            }
            else
            {
                // Negating int.MinValue stays negative in unchecked arithmetic, so that input
                // fails the range check below.
                nRefID = -refIDOrNegIndex;
            }
            // Out-of-range indexes and unmatched statuses (-1) leave every property at its
            // default.
            if (nRefID >= 0 && nRefID < RemoteJobRec.RemoteJobData.Count)
            {
                StatusID = RemoteJobData[nRefID].StatusID;
                EntryID = RemoteJobData[nRefID].EntryID;
                JobID = RemoteJobData[nRefID].JobID;
                JobName = RemoteJobData[nRefID].JobName;
                PrinterMakeModel = RemoteJobData[nRefID].PrinterMakeModel;
                StartTime = RemoteJobData[nRefID].StartTime;
                EndTime = RemoteJobData[nRefID].EndTime;
                Flags = RemoteJobData[nRefID].Flags;
                PrinterUuid = RemoteJobData[nRefID].PrinterUuid;
                RemoteIppResourcePath = RemoteJobData[nRefID].RemoteIppResourcePath;
                LocalFilePath = RemoteJobData[nRefID].LocalFilePath;
                MimeType = RemoteJobData[nRefID].MimeType;
                DownloadLink = RemoteJobData[nRefID].DownloadLink;
                JobRetrievalLink = RemoteJobData[nRefID].JobRetrievalLink;
                JobUriLink = RemoteJobData[nRefID].JobUriLink;
                DocumentUri = RemoteJobData[nRefID].DocumentUri;
                DocumentName = RemoteJobData[nRefID].DocumentName;
                DocFormat = RemoteJobData[nRefID].DocFormat;
                IsBorderless = RemoteJobData[nRefID].IsBorderless;
                Copies = RemoteJobData[nRefID].Copies;
                Media = RemoteJobData[nRefID].Media;
                MediaType = RemoteJobData[nRefID].MediaType;
                MediaSource = RemoteJobData[nRefID].MediaSource;
                Sides = RemoteJobData[nRefID].Sides;
                OrientationRequested = RemoteJobData[nRefID].OrientationRequested;
                PrintQuality = RemoteJobData[nRefID].PrintQuality;
                PrintColorMode = RemoteJobData[nRefID].PrintColorMode;
                UploadLink = RemoteJobData[nRefID].UploadLink;
                StorageLink = RemoteJobData[nRefID].StorageLink;
                RenderToPrintLink = RemoteJobData[nRefID].RenderToPrintLink;
                RenderToPdfLink = RemoteJobData[nRefID].RenderToPdfLink;
                JobLink = RemoteJobData[nRefID].JobLink;
                Status = RemoteJobData[nRefID].Status;
                // AutoMediaSize, JobImpressions, RollWidthInCm, ReleaseIntent and IsDesignJet are
                // not copied here and keep their defaults.
                PageRange = RemoteJobData[nRefID].PageRange;
            }
        }
    }
}
