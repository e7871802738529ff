/*
 * Keeps a per-device list of Action Center alert entries and stores it in local storage as
 * ActionCenter.xml under a ModelName/SerialNumber folder. ActionCenterStorageEntry turns an IORef,
 * plus optional device alert data, into one record with severity, priority, cartridge, user-action
 * bits and a set of state flags. ActionCenterStorage gives entries increasing IDs, can build them
 * from a product alert table (one entry per marker colour), and merges a device-built storage into
 * a stored one through Update, which keeps local flags on matched entries. Load resets the object,
 * restores the saved copy, may replace its entries with generated test entries, and then sorts
 * them. StorageFileName is worked out on first need by Load, Save, GetLastWriteTime or
 * SetToDevice, and creating it also creates the folders.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IXVEVO.Jarvis.Storage;
using System.Threading.Tasks;
using System.Linq;
using IXVEVO.Jarvis.Logger;
using IXVEVO.CoreVm;
using IXVEVO.ActionCenterVm.DataStructures;


namespace IXVEVO.ExtensionsVm.ActionCenter
{
    /// <summary>
    /// One alert record; its Flags field combines the f... bit constants below, and its fields are
    /// compared, copied and counted by ActionCenterStorage.
    /// </summary>
    [DataContract]
    public class ActionCenterStorageEntry
    {
        /// <summary>
        /// fDelete and fAdd are temporary merge marks set and cleared by
        /// ActionCenterStorage.Update; fReset (zero) clears a flag word, and fAdd is also tested on
        /// the storage's own Flags by CheckForTestCases.
        /// </summary>
        public const UInt32 fReset = 0;
        public const UInt32 fDelete = 0x00000001;
        public const UInt32 fAdd = 0x00000002;

        // Other flags, not using above, just put in 0x00000010 and higher for flags
        public const UInt32 fUnseenByUser = 0x00000010;
        public const UInt32 fAckedByUser = 0x00000020;    // The user has acknowledged this unread alert
        public const UInt32 fDeleted = 0x00000040;        // Deleted at the device with a user menu request
        public const UInt32 fDevAckSent = 0x00000080;     // An Ack has been sent to the device
        public const UInt32 fVisible = 0x00000100;        // The user has expanded this button menu
        public const UInt32 fReadByUser = 0x00000200;     // The user has read this alert once.
        public const UInt32 fImplemented = 0x00000400;    // The alert in its current form is being shown to the user
        public const UInt32 fProcessed = 0x00008000;      // The service has processed this alert
        public const UInt32 fReadTracked = 0x00010000;    // The "Ok" Button Is tracked (unused for now)
        public const UInt32 fOKedTracked = 0x00020000;    // The "Ok" Button Is tracked (unused for now)
        public const UInt32 fHelpTracked = 0x00040000;    // The "Help" Button Is tracked (unused for now)
        /// <summary>
        /// fDeleteTracked and fNextTracked are also tested against IORefRec.buttons in the
        /// constructor, where either one stops the Ok and Yes user-action bits from being set.
        /// </summary>
        public const UInt32 fDeleteTracked = 0x00080000;  // The "Delete" Button Is tracked
        public const UInt32 fSFSTracked = 0x00100000;     // The "Stored For Support" Button Is tracked (unused for now)
        public const UInt32 fEstInkTracked = 0x00200000;  // The "EstimatedInkLevels" Button Is tracked (unused for now)
        public const UInt32 fAlignTracked = 0x00400000;   // The "AutoAlignment" Button Is tracked (unused for now)
        public const UInt32 fNextTracked = 0x00800000;    // The "Next Alert" Button Is tracked
        /// <summary>
        /// Highest bit; the device-data constructor sets it on every Critical alert.
        /// </summary>
        public const UInt32 fDisableDelete = 0x80000000;

        /// <summary>
        /// Replaced by the device severity when device data is given, otherwise by the IORef
        /// record's severity.
        /// </summary>
        [DataMember] public AlertSeverity Severity = AlertSeverity.Information;
        [DataMember] public uint ID;                        // Storage internal record ID
        [DataMember] public uint IORef;                     // Notification IORef ID
        [DataMember] public uint SeqNumber;                 // Line number in R5057
        [DataMember] public uint Priority;                  // Priority in R5057
        [DataMember] public DateTime Created;               // Creation time
        [DataMember] public string Cartridge = string.Empty;           // Any associated cartridge
        [DataMember] public uint StationID;                 // 1 for OPPK for instance
        /// <summary>
        /// New entries start unseen, so once fImplemented is also set they count in
        /// GetAlertIndicatorCount until MarkEntriesAsSeenByUser clears the bit.
        /// </summary>
        [DataMember] public uint Flags = fUnseenByUser;     // See f... const value definitions
        [DataMember] public ProductStatusAlertIDEnum AlertID = ProductStatusAlertIDEnum.NoID;
        [DataMember] public StatusType CategoryID = StatusType.NoStatus;
        /// <summary>
        /// Bits set by the constructor: 0x1 help, 0x2 order part, 0x400 Ok, 0x800 Yes, 0x4000 send
        /// paths.
        /// </summary>
        [DataMember] public uint UserActions;             // Maintain Flag on for showing up to 3 buttons

        /// <summary>
        /// Stamps only Created; Update builds entries with it and then fills every field through
        /// Copy.
        /// </summary>
        public ActionCenterStorageEntry()
        {
            Created = DateTime.Now;
        }

        /// <summary>
        /// IORef stays 0 unless the IORefRec lookup returns the same number, and it is set back to
        /// 0 when colorIndex is past the end of a marker list, or is above 0 when there is no
        /// marker data. With two marker colours, indexes 0 and 1 keep the IORef and index 2 gets 0,
        /// which is how the table-driven storage constructor knows to stop.
        /// </summary>
        public ActionCenterStorageEntry(uint ioRef, int colorIndex = 0, ProductAlert devAlertData = null)
        {
            // Starting at 0 means an unknown IORef gives an entry that callers treat as invalid.
            IORef = 0;
            Created = DateTime.Now;

            var ioRefData = new IORefRec((int)ioRef);
            // The record counts as known only if it returns the IORef that was asked for.
            if (ioRefData.ioRef == ioRef)           // verify we are legal
            {
                IORef = ioRef;

                // Special case for R5107 data
                if (devAlertData != null)
                {
                    // When a string does not parse, TryParse sets the field to 0.
                    uint.TryParse(devAlertData.SequenceNumber, out SeqNumber);
                    uint.TryParse(devAlertData.Priority, out Priority);

                    if (devAlertData.ProductAlertDetails != null)
                    {
                        // If either marker list is present, each present list must reach
                        // colorIndex. If neither is present, only index 0 is valid, so an alert
                        // without marker data gives exactly one entry.
                        if (devAlertData.ProductAlertDetails.AlertDetailsMarkerColor != null ||
                            devAlertData.ProductAlertDetails.AlertDetailsMarkerLocation != null)
                        {
                            if (devAlertData.ProductAlertDetails.AlertDetailsMarkerLocation != null)
                            {
                                // Example: with locations ["1","2"], colorIndex 1 parses "2" into
                                // StationID and colorIndex 2 drops to the else branch.
                                if (devAlertData.ProductAlertDetails.AlertDetailsMarkerLocation.Count > colorIndex)
                                {
                                    uint.TryParse(devAlertData.ProductAlertDetails.AlertDetailsMarkerLocation[colorIndex], out StationID);
                                }
                                else
                                {
                                    // An index past the last location ends the per-colour
                                    // expansion.
                                    IORef = 0;
                                }
                            }

                            if (devAlertData.ProductAlertDetails.AlertDetailsMarkerColor != null)
                            {
                                if (devAlertData.ProductAlertDetails.AlertDetailsMarkerColor.Count > colorIndex)
                                {
                                    Cartridge = devAlertData.ProductAlertDetails.AlertDetailsMarkerColor[colorIndex];
                                }
                                else
                                {
                                    // The cartridge is cleared too, so an entry made invalid does
                                    // not carry a stale colour.
                                    Cartridge = string.Empty;
                                    IORef = 0;
                                }
                            }
                        }
                        else if (colorIndex > 0)
                        {
                            // There are no marker lists, so only the first colour index is kept.
                            IORef = 0;
                        }
                    }
                    else if (colorIndex > 0)
                    {
                        // There are no alert details, so only the first colour index is kept.
                        IORef = 0;
                    }

                    // Make sure we include any device included details
                    foreach (var resRec in ioRefData.fullTextResIDs)
                    {
                        if (resRec.alertDetailsNeeded != AlertDetailsEnum.None)
                        {
                            resRec.alertDetails = devAlertData.ProductAlertDetails;
                        }
                    }

                    Severity = devAlertData.Severity;
                    
                    // Don't let any Critical alerts be disabled
                    if (devAlertData.Severity == AlertSeverity.Critical)
                    {
                        // Critical device alerts get fDisableDelete.
                        SetFlag(fDisableDelete, true);
                    }
                }
                else
                {
                    // Without device data, severity and priority come from the IORef record.
                    Severity = ioRefData.severity;
                    Priority = ioRefData.priority;
                }

                // The null-conditional chain means this runs only when device details include a
                // user-action list.
                if (devAlertData?.ProductAlertDetails?.AlertDetailUserActionType != null)
                {
                    foreach (var userAction in devAlertData.ProductAlertDetails.AlertDetailUserActionType)
                    {
                        switch (userAction)
                        {
                            // UAPartOrder and Help both set the same help bit.
                            case UserAction.UAPartOrder:
                            case UserAction.Help:
                                UserActions |= 0x00000001;      // Help
                                break;

                            case UserAction.OrderPartOnline:
                                UserActions |= 0x00000002;      // Order part
                                break;

                            case UserAction.Ok:
                                // Ok is only offered when the record's buttons track neither
                                // Delete nor Next.
                                if (!(BIT_SET(ioRefData.buttons, fDeleteTracked) || BIT_SET(ioRefData.buttons, fNextTracked)))
                                    UserActions |= 0x00000400;  // Ok
                                break;

                            case UserAction.Yes:
                                if (!(BIT_SET(ioRefData.buttons, fDeleteTracked) || BIT_SET(ioRefData.buttons, fNextTracked)))
                                    UserActions |= 0x00000800;  // Yes
                                break;

                            // Both path variants set one shared bit, 0x4000.
                            case UserAction.HelpWithFlowPath: // When included, always send flow path strings back as desired
                            case UserAction.HelpWithCodePath: // When included, always send code path strings back as desired
                                UserActions |= 0x00004000;      // Send paths
                                break;

                            default:
                                break;
                        }
                    }
                }

                // Entries built from a known IORef are marked implemented, and only these count in
                // GetAlertIndicatorCount.
                Flags |= fImplemented;

                if (devAlertData != null)
                {
                    // Without device data, AlertID stays NoID and CategoryID is derived from that.
                    AlertID = devAlertData.ProductStatusAlertId;
                }
                CategoryID = IORefRec.CategoryIDFromAlertID(AlertID);

                // A record with no cartridge list text clears Cartridge, even if a marker colour
                // was set above.
                if( string.IsNullOrEmpty(ioRefData.cartridgeListText) )
                {
                    Cartridge = "";
                }
            }
        }

        /// <summary>
        /// Copies every stored field, including CategoryID, from another entry.
        /// </summary>
        public void Copy(ActionCenterStorageEntry rhs)
        {
            // ID is copied as well; in Update, AddEntry then replaces it with a fresh local ID.
            ID            = rhs.ID;
            IORef         = rhs.IORef;
            SeqNumber     = rhs.SeqNumber;
            Severity     = rhs.Severity;
            Priority      = rhs.Priority;
            Created       = rhs.Created;
            Cartridge     = rhs.Cartridge;
            StationID     = rhs.StationID;
            Flags         = rhs.Flags;
            AlertID         = rhs.AlertID;
            CategoryID    = rhs.CategoryID;
          UserActions = rhs.UserActions;
        }

        /// <summary>
        ///  Defines whether an alert coming from a device is functionally equivalent to a stored alert
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public bool FunctionallyEquivalantTo(ActionCenterStorageEntry entry)
        {
            bool result = false;

            if (entry != null)
            {
                // Matching uses only IORef and Cartridge, so two colours of one alert stay
                // separate entries, while changes in severity, priority or station do not break a
                // match; a null entry never matches.
                result = (IORef == entry.IORef && Cartridge == entry.Cartridge);
            }

            return result;
        }

        /// <summary>
        /// Sets a flag for item
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="bSet"></param>
        /// <returns></returns>
        public bool SetFlag(UInt32 flag, bool bSet)
        {
            UInt32 oldFlags = Flags;
            if (bSet)
            {
                Flags |= flag;
            }
            else
            {
                Flags &= ~flag;
            }
            // Returns true only when the bits changed; for example, setting a bit that is already
            // set returns false.
            return (Flags == oldFlags) ? false : true;
        }

        /// <summary>
        /// True only when every bit of Bit is present in Mask; a Bit of 0 (fReset) is always
        /// reported as set.
        /// </summary>
        private bool BIT_SET(uint Mask, uint Bit)
        {
            return ((Mask & Bit) == Bit);
        }

        /// <summary>
        /// Tests whether a bit is set
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        public bool IsFlagSet(UInt32 flag)
        {
            return BIT_SET(Flags, flag);
        }
    }


    /// <summary>
    /// Holds the entry list and per-device settings, and serializes itself as a whole through Save
    /// and Load.
    /// </summary>
    [DataContract]
    public class ActionCenterStorage : IXVEVO.ActionCenterVm.DataStructures.IActionCenterStorage
    {
        [DataMember] public uint Version = 1;                                                   // Opaque file version info

        /// <summary>
        /// Set from the file's timestamp after Load and Save; it is MinValue when the file is
        /// missing or cannot be read.
        /// </summary>
        [DataMember] public DateTime LastWriteTime = DateTime.MinValue;

        [DataMember] public string ModelName = string.Empty;                                    // Used to create a folder path and set of file names
        [DataMember] public string SerialNumber = string.Empty;                                 // Used with ModelName to create a folder path and set of file names
        /// <summary>
        /// Update only matches entries when the device storage's number is at least this one, and
        /// SetToDevice sets it back to 0.
        /// </summary>
        [DataMember] public uint AlertTableModNum;                                              // This is used to check for an Alert table updated alert

        /// <summary>
        /// A path relative to local storage, built by GetDataFileName as
        /// ModelName/SerialNumber/ActionCenter.xml.
        /// </summary>
        [DataMember] public string StorageFileName = string.Empty;                              // The file name for this object

        /// <summary>
        /// Starts at 1, AddEntry increments it, and it is persisted so IDs keep increasing across
        /// saves; Reset sets it back to 1.
        /// </summary>
        [DataMember] public uint NextEntryID = 1;                                               // For internal storage reference
        /// <summary>
        /// When it holds values, CheckForTestCases builds entries only for these IORefs instead of
        /// walking the full list.
        /// </summary>
        [DataMember] public List<int> IORefSubset = new List<int>();                            // If non-null, used for test cases
        [DataMember] public List<ActionCenterStorageEntry> Entries = new List<ActionCenterStorageEntry>();   // The detailed list of action center items

        /// <summary>
        /// Static, so all instances share one logger; each constructor that receives a logger
        /// replaces it.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        static ILogHelper Logger { get; set; }

        //------------Constructors

        public ActionCenterStorage()
        { }

        public ActionCenterStorage(IHPFileSystem fileSystem, string modelName, string serialNumber, ILogHelper logger)
        {
            // Only the constructors with parameters set the file system; an instance made with the
            // parameterless constructor has none for the file operations.
            _fileSystem = fileSystem;
            ModelName = modelName;
            SerialNumber = serialNumber;
            Logger = logger;
        }

        /// <summary>
        /// Builds a device-side storage from the product alert table; a null table leaves model,
        /// serial and logger unset. For each alert with a non-zero IORef, entries are made for
        /// colour index 0, 1, 2 ... until one comes back with an IORef not above 60000. For
        /// example, an alert with two marker colours adds two entries.
        /// </summary>
        public ActionCenterStorage(IHPFileSystem fileSystem, string modelName, string serialNumber, ProductAlertTable prodAlertTable, SmartAppDeviceDataContract device, ILogHelper logger)
        {
            _fileSystem = fileSystem;
            if (prodAlertTable != null)
            {
                ModelName = modelName;
                SerialNumber = serialNumber;
                Logger = logger;
                var prodAlertList = prodAlertTable.ProductAlertsList;
                // A modification number that does not parse becomes 0.
                uint.TryParse(prodAlertTable.StrModificationNumber, out AlertTableModNum);
                if (prodAlertList != null)
                {
                    foreach (var aProdAlert in prodAlertList)
                    {
                        uint ioRef = IORefUtils.GetAlertIORef(aProdAlert, device);
                        if (ioRef != 0)
                        {
                            int colorIndex = 0;
                            bool bNextColor = true;
                            while (bNextColor)
                            {
                                // The post-increment passes the current index and moves on to the
                                // next colour.
                                var acEntry = new ActionCenterStorageEntry(ioRef, colorIndex++, aProdAlert);
                                if (acEntry.IORef > 60000)
                                {
                                    AddEntry(acEntry);
                                }
                                else
                                {
                                    bNextColor = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        //---------methods
        public void Copy(ActionCenterStorage rhs)
        {
            // The list fields are assigned, not duplicated, so this storage and rhs then share the
            // same IORefSubset and Entries lists; Version and LastWriteTime are not copied.
            AlertTableModNum = rhs.AlertTableModNum;
            ModelName        = rhs.ModelName;          
            SerialNumber     = rhs.SerialNumber;       
            StorageFileName  = rhs.StorageFileName;    
            NextEntryID      = rhs.NextEntryID;        
            Flags            = rhs.Flags;              
            IORefSubset      = rhs.IORefSubset;        
            Entries          = rhs.Entries;
        }

        /// <summary>
        /// Clears the lists in place but keeps ModelName, SerialNumber and StorageFileName, so the
        /// next Save or Load still uses the same file.
        /// </summary>
        public void Reset()
        {
            AlertTableModNum = 0;
            NextEntryID = 1;
            Flags = ActionCenterStorageEntry.fReset;
            IORefSubset.Clear();
            Entries.Clear();
        }

        public void AddEntry(ActionCenterStorageEntry entry)
        {
            // Any ID the entry already had is overwritten.
            entry.ID = NextEntryID++;
            Entries.Add(entry);
        }

        /// <summary>
        /// Find an item by its ID, return null if not found
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public ActionCenterStorageEntry FindEntry(uint ID)
        {
            // A linear scan that returns the first entry with that ID.
            foreach (var entry in Entries)
            {
                if (entry.ID == ID)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Used to set a storage as device specific
        /// </summary>
        /// <param name="modelName"></param>
        /// <param name="serialNumber"></param>
        /// <param name="bForce"></param>
        public async void SetToDevice(string modelName, string serialNumber, bool bForce = false)
        {
            // Writes the current entries to file under the old identity, then switches model and
            // serial and empties the list. A name already in StorageFileName is kept, since a new
            // one is only built when it is empty. Being async void, callers such as Update cannot
            // await it.
            if (bForce || ModelName != modelName || SerialNumber != serialNumber)
            {
                await Save();
                AlertTableModNum = 0;
                ModelName = modelName;
                SerialNumber = serialNumber;

                if (string.IsNullOrEmpty(StorageFileName))
                {
                    StorageFileName = await GetDataFileName(_fileSystem, ModelName, SerialNumber);
                }

                Entries.Clear();
            }
        }

        public void MarkEntriesAsSeenByUser()
        {
            // Clears the unseen bit on every entry, including entries with IORef 0.
            SetFlagAllEntries(ActionCenterStorageEntry.fUnseenByUser, false, false);
        }

        /// <summary>
        /// Returns false only when no entry has that ID; an entry whose flag was already in the
        /// requested state still returns true.
        /// </summary>
        private bool MarkEntry(uint ID, uint flag, bool state = true)
        {
            bool result = true;
            var entry = FindEntry(ID);
            if (entry != null)
            {
                entry.SetFlag(flag, state);
            }
            else
            {
                result = false;
            }
            return result;
        }

        public bool MarkEntryAckedByUser(uint ID)
        {
            return MarkEntry(ID, ActionCenterStorageEntry.fAckedByUser, true);
        }


        public bool MarkEntryDeleted(uint ID)
        {
            return MarkEntry(ID, ActionCenterStorageEntry.fDeleted, true);
        }

        public bool MarkEntryDevAckSent(uint ID)
        {
            return MarkEntry(ID, ActionCenterStorageEntry.fDevAckSent, true);
        }

        private bool BIT_SET(uint Mask, uint Bit)
        {
            return ((Mask & Bit) == Bit);
        }


        /// <summary>
        /// Counts entries whose Flags contain every bit of flag.
        /// </summary>
        public int CountFlaggedEntries(uint flag)
        {
          int result = 0;
          foreach( var entry in Entries)
          {
            if( BIT_SET(entry.Flags, flag) )
            {
              result++;
            }
          }
          return result;
        }
        /// <summary>
        /// Counts distinct IORefs among implemented, unseen entries. For example, three unseen
        /// entries with IORefs 70001, 70001 and 70002 give 2, so two colours of one alert count
        /// once.
        /// </summary>
        public int GetAlertIndicatorCount(uint flag)
        {
          int result = 0;
          List<uint> ioRefs = new List<uint>();

            foreach (var entry in Entries)
            {
                if( BIT_SET(entry.Flags, ActionCenterStorageEntry.fImplemented) && BIT_SET(entry.Flags, ActionCenterStorageEntry.fUnseenByUser) )
                {
                  if (ioRefs.FindIndex(x => x == entry.IORef) < 0)
                  {
                    ioRefs.Add(entry.IORef);
                    result++;
                  }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets or clears a flag to all entries in a table
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="state"></param>
        public void SetFlagAllEntries(uint flag, bool state, bool bOnlyDevEntries = false)
        {
            foreach (var entry in Entries)
            {
                // With bOnlyDevEntries true, entries with IORef 0 are skipped.
                if (!bOnlyDevEntries || entry.IORef != 0)
                {
                    entry.SetFlag(flag, state);
                }
            }
        }

        public void SetFlagByIORef(uint ioRef, uint flag, bool state)
        {
            // Applies to every entry with that IORef, so all colour entries of one alert change
            // together.
            foreach(var entry in Entries)
            {
                if (entry.IORef == ioRef)
                {
                    entry.SetFlag(flag, state);
                }
            }
        }

        const bool OnlyDevEntries = true;
        /// <summary>
        /// Tests the storage-level Flags, which use the constants at the end of the class, not the
        /// entry flags.
        /// </summary>
        public bool IsFlagSet(uint flag)
        {
            return BIT_SET(Flags, flag);
        }

        /// <summary>
        /// Set the flags in this one from another storage
        /// </summary>
        /// <param name="acsFromDevice"></param>
        public bool Update(ActionCenterStorage acsFromDevice)
        {
            // Merges by marking: every local entry is marked fDelete and every device entry fAdd,
            // each matching pair clears both marks, local entries still marked are removed, and
            // device entries still marked are copied in with new IDs. Matched local entries keep
            // their own flags, so user state such as acked or seen survives. For example, local
            // {A,B} and device {B,C} keep B, remove A and add C. The result is true whenever
            // anything matched, was removed or was added.
            bool result = false;

            // When model or serial differ, this path also empties the local entry list.
            SetToDevice(acsFromDevice.ModelName, acsFromDevice.SerialNumber);
            // Local entries with IORef 0 are never matched below, so this mark always removes
            // them.
            SetFlagAllEntries(ActionCenterStorageEntry.fDelete, true, false);
            // This changes the flags of the argument's own entries.
            acsFromDevice.SetFlagAllEntries(ActionCenterStorageEntry.fAdd, true, false);

            // When the device's alert table number is lower than the stored one, nothing matches,
            // so all local entries are replaced by copies of the device entries.
            if (acsFromDevice.AlertTableModNum >= AlertTableModNum)
            {
                foreach (var entry in Entries)
                {
                    if (entry.IORef != 0)
                    {
                        foreach (var deviceEntry in acsFromDevice.Entries)
                        {
                            if (deviceEntry.FunctionallyEquivalantTo(entry))
                            {
                                entry.SetFlag(ActionCenterStorageEntry.fDelete, false);
                                deviceEntry.SetFlag(ActionCenterStorageEntry.fAdd, false);
                                result = true;
                            }
                        }
                    }
                }
            }

            // Removes every local entry left unmatched.
            if(Entries.RemoveAll(entry => BIT_SET(entry.Flags, ActionCenterStorageEntry.fDelete)) > 0)
            {
                result = true;
            }
  
            foreach (var deviceEntry in acsFromDevice.Entries)
            {
                if (BIT_SET(deviceEntry.Flags, ActionCenterStorageEntry.fAdd))
                {
                    // Each new entry is a copy, so the local list does not share entry objects
                    // with acsFromDevice.
                    var entry = new ActionCenterStorageEntry();
                    entry.Copy(deviceEntry);
                    AddEntry(entry);
                    result = true;
                }
            }

            // The device number is adopted even when it is lower than the stored one.
            AlertTableModNum = acsFromDevice.AlertTableModNum;           
            return result;
        }

        /// <summary>
        /// sets up test-cases if needed
        /// </summary>
        private void CheckForTestCases(bool bForce = false)
        {
            // Runs when forced or when the storage Flags has fAdd, and replaces all entries. In
            // subset mode, each IORefSubset value is looked up and unknown ones are skipped.
            // Otherwise IORefRec is called with 0, -1, -2 ... and the walk stops at the first
            // record whose ioRef is not above 0.
            if (bForce || BIT_SET(Flags, ActionCenterStorageEntry.fAdd) )
            {
                bool bSubsetMode = IORefSubset != null && IORefSubset.Count() > 0;
                Entries.Clear();
                int index = 0;
                do
                {
                    IORefRec ioRef = null;
                    if (IORefSubset != null && IORefSubset.Any())
                    {
                        ioRef = new IORefRec(IORefSubset[index++]);
                    }
                    else
                    {
                        // The post-decrement passes the current index, so the first lookup uses 0.
                        ioRef = new IORefRec(index--);
                    }
                    if (ioRef.ioRef > 0)
                    {
                        var entry = new ActionCenterStorageEntry(ioRef.ioRef);
                        // The index has already moved, so SeqNumber is 1-based in both modes; for
                        // example, the first entry gets Math.Abs(-1) or 1.
                        entry.SeqNumber = (uint)Math.Abs(index);
                        entry.StationID = 0;
                        // Replaces whatever cartridge the constructor set with the record's
                        // cartridge list text.
                        entry.Cartridge = ioRef.cartridgeListText;
                        entry.AlertID = ioRef.alertID;
                        AddEntry(entry);
                    }

                    if (ioRef.ioRef <= 0 && !bSubsetMode)
                    {
                        break;  // Stop at the first invalid IORef for the complete list
                    }

                }
                while (!bSubsetMode || index < IORefSubset.Count());

                // Clearing fAdd stops the next Load from generating test entries again unless it
                // is forced.
                Flags &= ~ActionCenterStorageEntry.fAdd;
            }
        }

        public async Task<DateTime> GetLastWriteTime()
        {
            DateTime lastWriteTime = DateTime.MinValue;
            // Any timestamp earlier than this cutoff is treated as a missing file.
            DateTime dtFileMissingCheck = new DateTime(1900, 1, 1);
            try
            {
                // Builds and caches the file name on first use, which also creates the folders.
                if (string.IsNullOrEmpty(StorageFileName))
                {
                    StorageFileName = await GetDataFileName(_fileSystem, ModelName, SerialNumber);
                }
                if (StorageFileName.Length > 0)
                {
                    var localFolder = await _fileSystem.GetLocalStorageFolderAsync();
                    var file = await localFolder.GetFileAsync(StorageFileName);

                    if (file != null)
                    {
                        lastWriteTime = file.GetLastWriteTime();
                    }
                    if (lastWriteTime < dtFileMissingCheck)
                    {
                        lastWriteTime = DateTime.MinValue;
                    }
                }
            }
            catch (Exception)
            {
            }

            return lastWriteTime;
        }

        /// <summary>
        /// Utility function used to set a path to a data structure
        /// </summary>
        /// <param name="modelName"></param>
        /// <returns></returns>
        public static async Task<string> GetDataFileName(IHPFileSystem fileSystem, string modelName, string serialNumber, bool bFullPath = false)
        {
            // The result is a path relative to local storage; for example, model "M1" and serial
            // "S2" give Path.Combine("M1", "S2", "ActionCenter.xml"). With bFullPath, the local
            // storage folder's path is put in front of it.
            var folderPath = await CreateFolder(fileSystem, modelName, serialNumber);
            string fileName = System.IO.Path.Combine(folderPath, "ActionCenter.xml");
            if (bFullPath)
            {
                fileName = System.IO.Path.Combine((await fileSystem.GetLocalStorageFolderAsync()).Path, fileName);
            }
            return fileName;
        }

        private static async Task<string> CreateFolder(IHPFileSystem fileSystem, string modelName, string serialNumber)
        {
            var localFolder = await fileSystem.GetLocalStorageFolderAsync();

            // An empty model name is replaced and logged, so the file still gets a folder.
            if (string.IsNullOrEmpty(modelName))
            {
                modelName = "Unknown Model";
                Logger?.LogError(() => { return $"ActionCenterStorage::CreateFolder: ModelName is null or empty!"; });
            }

            // With no serial number, the file goes straight into the model folder.
            var folderName = string.IsNullOrEmpty(serialNumber) ? modelName : System.IO.Path.Combine(modelName, serialNumber);

            // Only when the combined folder is missing are both levels created, and OpenIfExists
            // keeps an existing model folder.
            if (await localFolder.CheckExistsAsync(folderName) == JStorageExistenceCheckResult.FolderDoesNotExist)
            {
                var folder = await localFolder.CreateFolderAsync(modelName, JStorageCreationCollisionOption.OpenIfExists);
                await folder.CreateFolderAsync(serialNumber, JStorageCreationCollisionOption.OpenIfExists);
            }
            return folderName;
        }

        private IHPFileSystem _fileSystem;

        /// <summary>
        /// Load local storage
        /// Use for Test Cases by setting IORefSubset
        /// If null, test cases are not used
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Load(bool bTestCase = false)
        {
            // Resets first, so a missing or unreadable file leaves an empty storage that keeps its
            // model, serial and file name. A Restore failure is logged and treated as an empty
            // list, only the first restored object is used, and the method always returns true.
            Reset();
            try
            {
                if (string.IsNullOrEmpty(StorageFileName))
                {
                    StorageFileName = await GetDataFileName(_fileSystem, ModelName, SerialNumber);
                }

                ActionCenterStorage dataStore = null;
                IHPFolder localFolder = await _fileSystem.GetLocalStorageFolderAsync();
                List<ActionCenterStorage> dsList = null;
                try
                {
                    dsList = await localFolder.Restore<ActionCenterStorage>(StorageFileName);
                }
                catch (Exception e)
                {
                    Logger?.LogException(() => { return $"ActionCenterStorage::Load: Restore ({StorageFileName})"; }, e);
                }
                if (dsList == null)
                {
                    dsList = new List<ActionCenterStorage>();
                }
                if (dsList.Count > 0)
                {
                    dataStore = dsList[0];
                }
                if (dataStore != null)
                {
                    // Copy adopts the restored object's lists and storage Flags.
                    Copy(dataStore);
                }

                // Runs after the restored Flags are copied, so a saved fAdd flag also causes test
                // entries to be generated.
                CheckForTestCases(bTestCase);

                //
                // Reorder entries based on severity and priority by default, ordered by IORef if bits set in flags
                //
                if (Entries.Count > 0)
                {
                    // Default order is Severity by enum value, then Priority, then IORef; LINQ
                    // ordering is stable, so full ties keep their loaded order.
                    var sortedEntries = Entries.OrderBy(x => x.Severity).ThenBy(x => x.Priority).ThenBy(x => x.IORef).Select(x => x).ToList();
                    // The storage flag fOrderByIORefNumber switches to ordering by IORef only.
                    if (BIT_SET(Flags, fOrderByIORefNumber))
                    {
                        sortedEntries = Entries.OrderBy(x => x.IORef).Select(x => x).ToList();
                    }
                    Entries = sortedEntries; // critical issue to not use clear and list, instead we need to activley reset the member to avoid upstream heartache
                }
                LastWriteTime = await GetLastWriteTime();

            }
            catch (Exception e)
            {
                Logger?.LogException(() => { return $"ActionCenterStorage::Load ({StorageFileName})"; }, e);
            }

            return true;
        }


        /// <summary>
        /// Saves the storage to its data file
        /// </summary>
        /// <returns></returns>
        public async Task<uint> Save()
        {
            // Builds the file name when it is empty, which also creates the folders.
            if (string.IsNullOrEmpty(StorageFileName))
            {
                StorageFileName = await GetDataFileName(_fileSystem, ModelName, SerialNumber);
            }

            if (StorageFileName.Length > 0)
            {
                try
                {
                    var localFolder = await _fileSystem.GetLocalStorageFolderAsync();
                    // Serializes the whole object, including Entries and the storage Flags, then
                    // reads the new timestamp back from the file.
                    await localFolder.SaveObject<ActionCenterStorage>( StorageFileName, this );
                    LastWriteTime = await GetLastWriteTime();
                }
                catch (Exception e)
                {
                    // Errors are logged, not thrown, and the method returns 0 in every case.
                    Logger?.LogException(() => { return $"ActionCenterStorage::Save ({StorageFileName})"; }, e);
                }
            }

            return 0;
        }

        //---------DATA
        public const UInt32 fSuppressDeviceUpdates = 0x00000001;
        public const UInt32 fInitWithAllDevAlerts = 0x00000002;  // take all device supplied alerts and map to IORefs in the local alerRes2resolve
        public const UInt32 fShowIORefNumber = 0x00000004;       // Used for debugging what test case each alert is associated with
        public const UInt32 fOrderByIORefNumber = 0x00000008;    // Forces ordering by IORef (useful for aem deploy)
        public const UInt32 fSuppressDeviceAcks = 0x00000010;    // suppress storage updates from the device
        /// <summary>
        /// Storage-level flag word; it starts at 0, Reset clears it, Load reads fOrderByIORefNumber
        /// from it, and CheckForTestCases tests and clears the entry constant fAdd on it.
        /// </summary>
        [DataMember]
        public uint Flags = ActionCenterStorageEntry.fReset;

    }
}
