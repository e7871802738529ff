/*
 * Declares the contracts for a record of one file printed through the cloud and for the on-disk
 * store that keeps such records. A job carries its printer, its document and print settings, its
 * cloud links, and a uint flag word that SetFlag and IsFlagSet act on one flag at a time. The
 * store holds the jobs in Entries with its own flag word, can apply one flag to every entry, and
 * can remove expired jobs or reorder them. It is read and written asynchronously through an
 * IHPFileSystem handed in on each call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Storage;

namespace IXVEVO.Jarvis.DeviceSvcs.HpConnected
{
    /// <summary>
    /// One file printed through the cloud: the printer, the document and its print settings, the
    /// cloud links of its upload, rendering and job, and its state (StatusID, Status, Flags).
    /// </summary>
    public interface IConnectedRemoteJob
    {
        /// <summary>
        /// With only the flag given, bSet is true and the flag is set; passing false clears it
        /// instead.
        /// </summary>
        bool SetFlag(uint flag, bool bSet = true);

        bool IsFlagSet(uint flag);

        uint StatusID { get; set; }
        uint EntryID { get; set; }
        string JobName { get; set; }
        int JobID { get; set; }
        string PrinterMakeModel { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        uint Flags { get; set; }
        bool IsBorderless { get; set; }
        float RollWidthInCm { get; set; }
        bool IsDesignJet { get; set; }
        string PrinterUuid { get; set; }
        string RemoteIppResourcePath { get; set; }
        string LocalFilePath { get; set; }
        string MimeType { get; set; }
        string DownloadLink { get; set; }
        string JobRetrievalLink { get; set; }
        string JobUriLink { get; set; }
        string UploadLink { get; set; }
        string StorageLink { get; set; }
        string RenderToPrintLink { get; set; }
        string RenderToPdfLink { get; set; }
        string JobLink { get; set; }
        string Status { get; set; }
        string ErrorCode { get; set; }
        string AutoMediaSize { get; set; }
        string DocumentUri { get; set; }
        string DocumentName { get; set; }
        string DocFormat { get; set; }
        int Copies { get; set; }
        string Media { get; set; }
        string MediaType { get; set; }
        string MediaSource { get; set; }
        string Sides { get; set; }
        int OrientationRequested { get; set; }
        uint PrintQuality { get; set; }
        string PrintColorMode { get; set; }
        string PageRange { get; set; }
        int JobImpressions { get; set; }
        string ReleaseIntent { get; set; }
    }

    /// <summary>
    /// The remote jobs kept on disk for the activity list.
    /// </summary>
    public interface IConnectedRemoteJobStorage
    {
        uint Flags { get; set; }

        /// <summary>
        /// Has only a getter, so callers change the list's contents but cannot swap in another
        /// list.
        /// </summary>
        List<IConnectedRemoteJob> Entries { get; }

        bool IsFlagSet(uint flag);

        /// <summary>
        /// Applies one flag to every job in Entries in a single call; state chooses whether it is
        /// set or cleared.
        /// </summary>
        void SetFlagAllEntries(uint flag, bool state);

        void MarkEntriesAsSeenByUser();

        /// <summary>
        /// Called with no argument, the expiry age is 7 days.
        /// </summary>
        bool RemoveExpiredJobs(uint days = 7);

        void ReorderJobEntries();

        /// <summary>
        /// The store does not hold the file system, so Load and Save each take one on every call;
        /// bTestCase is false unless given.
        /// </summary>
        Task<bool> Load(IHPFileSystem fileSystem, bool bTestCase = false);

        /// <summary>
        /// Answers a uint, unlike Load, which answers a bool.
        /// </summary>
        Task<uint> Save(IHPFileSystem fileSystem);
    }
}
