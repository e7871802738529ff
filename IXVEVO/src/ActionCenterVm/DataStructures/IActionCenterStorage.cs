/*
 * Declares the contract for action center storage, so callers can depend on an interface rather
 * than the concrete store. Entries are addressed by a uint ID and carry uint flags that members
 * set, test and count. The store can be tied to a device by model name and serial number, merged
 * with a copy read from the device through Update, and loaded and saved asynchronously.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.ActionCenter;

namespace IXVEVO.ActionCenterVm.DataStructures
{
    using System;
	
    // Abstract interface for the action center class
    // For better unit testing
    interface IActionCenterStorage
    {
        void Copy(ActionCenterStorage rhs);
        void Reset();
        void AddEntry(ActionCenterStorageEntry entry);
        ActionCenterStorageEntry FindEntry(uint ID);
        void SetToDevice(string modelName, string serialNumber, bool bForce = false);
        bool IsFlagSet(uint flag);
        void MarkEntriesAsSeenByUser();
        bool MarkEntryAckedByUser(uint ID);
        bool MarkEntryDeleted(uint ID);
        bool MarkEntryDevAckSent(uint ID);
        int CountFlaggedEntries(uint flag);
        int GetAlertIndicatorCount(uint flag);
        void SetFlagAllEntries(uint flag, bool state, bool bOnlyDevEntries= false);
        void SetFlagByIORef(uint ioRef, uint flag, bool state);
        bool Update(ActionCenterStorage acsFromDevice);
        System.Threading.Tasks.Task<DateTime> GetLastWriteTime();
        Task<bool> Load(bool bTestCase = false);
        Task<uint> Save();
    }
}
