/*
 * Turns a product alert into a numeric reference that is used to look up the alert's base text.
 * The alert's own StringId wins when it parses to a nonzero unsigned number. Otherwise, for toner
 * devices whose alert id appears in LaserXRef, the table gives a base value. GetAlertIORef then
 * adjusts that value by the alert details: consumable type, jam location or door cover location.
 * When none of this applies, the result is 0.
 */
using System.Collections.Generic;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;

namespace IXVEVO.ActionCenterVm.DataStructures
{
    /// <summary>
    /// Stateless holder for the static lookup table and the method that reads it; nothing here is
    /// instance data.
    /// </summary>
    public class IORefUtils
    {
        /// <summary>
        /// Base reference per alert id. The 75xxx entries are 5 apart, and the method adds at most
        /// 3 to them, so an adjusted value never reaches the next entry; for example,
        /// TrayMisinstalled 75065 can become at most 75068, below TrayOpen's 75060 + 10. Entries in
        /// the 85xxx range are used as they stand. The table is read-only in practice: nothing in
        /// this class adds to it or removes from it.
        /// </summary>
        private static Dictionary<ProductStatusAlertIDEnum, uint> LaserXRef = new Dictionary<ProductStatusAlertIDEnum, uint>()
        {
            {ProductStatusAlertIDEnum.PrintDeviceUnreachable,  75000},
            {ProductStatusAlertIDEnum.DeviceInError, 75005},
            {ProductStatusAlertIDEnum.PaperTray2Empty, 75010},
            {ProductStatusAlertIDEnum.PaperTray3Empty, 75015},
            {ProductStatusAlertIDEnum.StapleCartridgeEmpty, 75020},
            {ProductStatusAlertIDEnum.DoorCoverOpen, 75025},
            {ProductStatusAlertIDEnum.DeviceOffline, 75030},
            {ProductStatusAlertIDEnum.StapleCartridgeLow, 75035},
            {ProductStatusAlertIDEnum.TonerLow, 75040},
            {ProductStatusAlertIDEnum.ConsumableMissing, 75045},
            {ProductStatusAlertIDEnum.RearDoorOpen, 75195},
            {ProductStatusAlertIDEnum.PopulationChange, 75050},
            {ProductStatusAlertIDEnum.TrayPositionNotSet, 75055},
            {ProductStatusAlertIDEnum.TrayOpen, 75060},
            {ProductStatusAlertIDEnum.TrayMisinstalled, 75065},
            {ProductStatusAlertIDEnum.InterlockOpen, 75070},
            {ProductStatusAlertIDEnum.LatchOpen, 75075},
            {ProductStatusAlertIDEnum.TrayLatchMisaligned, 75080},
            {ProductStatusAlertIDEnum.PaperTray1Empty, 75085},
            {ProductStatusAlertIDEnum.NoPaper, 75095},
            {ProductStatusAlertIDEnum.PoweringOff, 75090},
            {ProductStatusAlertIDEnum.MediaRemovalFailure, 75100},
            {ProductStatusAlertIDEnum.OutputBinFull, 75105},
            {ProductStatusAlertIDEnum.PrintMediaTooSmall, 75110},
            {ProductStatusAlertIDEnum.PrintingPaused, 75115},
            {ProductStatusAlertIDEnum.ToningEnd, 75120},
            {ProductStatusAlertIDEnum.WarmingUp, 75125},
            {ProductStatusAlertIDEnum.NonHpToner, 75130},
            {ProductStatusAlertIDEnum.IntPageCountErr, 75135},
            {ProductStatusAlertIDEnum.CheckingEngine, 75140},
            {ProductStatusAlertIDEnum.NotReady, 75145},
            {ProductStatusAlertIDEnum.ClearingJam, 75150},
            {ProductStatusAlertIDEnum.CheckDoorCover, 75155},
            {ProductStatusAlertIDEnum.VersionError, 75160},
            {ProductStatusAlertIDEnum.LowBattery, 75165},
            {ProductStatusAlertIDEnum.RemoveJobFromTray1, 75170},
            {ProductStatusAlertIDEnum.PowerFault, 75175},
            {ProductStatusAlertIDEnum.ServiceModuleTurnedOff, 75180},
            {ProductStatusAlertIDEnum.ServiceModuleTurnedOn, 75185},
            {ProductStatusAlertIDEnum.NonHpOther, 75190},
            {ProductStatusAlertIDEnum.CleaningKit, 75200},
            {ProductStatusAlertIDEnum.CheckMotor, 85002},
            {ProductStatusAlertIDEnum.CheckRegSection, 85008},
            {ProductStatusAlertIDEnum.CheckJam1, 85009},
            {ProductStatusAlertIDEnum.CheckManualFeedSection, 85011},
            {ProductStatusAlertIDEnum.CheckMisfeed, 85012},
            {ProductStatusAlertIDEnum.CheckReversalSection, 85013},
            {ProductStatusAlertIDEnum.CheckWrappingJam, 85018},
            {ProductStatusAlertIDEnum.CheckMediaCount, 85019}
        };

        /// <summary>
        /// This method converts an alert id into an offset for the resource manager to properly get the base i/o problem string for the product.
        /// We do this client side to limit the number of entries that need to be required on the server.
        /// If changes to product alerts are required for new printer models and they want those strings
        /// available in alert details of DC 15.2+, we can create a new entry in server side and add the offsets
        /// for impacted models to the base i.o. alert string.
        /// </summary>
        /// <returns>The alert IO reference.</returns>
        /// <param name="device">Device.</param>
        /// <param name="alert">Alert.</param>
        public static uint GetAlertIORef(ProductAlert alert, SmartAppDeviceDataContract device)
        {
            // Zero doubles as "no reference yet"; the fallback below only runs while it stays 0.
            uint ioRef = 0;

            // The return value is ignored because TryParse leaves ioRef at 0 on a null, empty or
            // non-numeric StringId, and a StringId of "0" behaves the same way. Because ioRef is
            // tested first in the condition below, device is only read when this parse gives 0.
            uint.TryParse(alert.StringId, out ioRef);

            // if no reference was given, parse unknown printers by checking for matching device type
            if (ioRef == 0 && device.IsTonerDevice && LaserXRef.ContainsKey(alert.ProductStatusAlertId))
            {
                // Safe to index here because ContainsKey was checked in the same condition. Table
                // alerts that no case below handles, such as DeviceInError, keep this base value
                // unchanged.
                ioRef = LaserXRef[alert.ProductStatusAlertId];

                // parse errors that share ags strings but have different consumable types
                switch (alert.ProductStatusAlertId)
                {
                    // These cases set the value the table already holds, except LowBattery, which
                    // the table maps to 75165 but this switch replaces with 85017.
                    case ProductStatusAlertIDEnum.CheckMotor:
                        ioRef = 85002; break;
                    case ProductStatusAlertIDEnum.CheckRegSection:
                        ioRef = 85008; break;
                    case ProductStatusAlertIDEnum.CheckJam1:
                        ioRef = 85009; break;
                    case ProductStatusAlertIDEnum.CheckManualFeedSection:
                        ioRef = 85011; break;
                    case ProductStatusAlertIDEnum.CheckMisfeed:
                        ioRef = 85012; break;
                    case ProductStatusAlertIDEnum.CheckReversalSection:
                        ioRef = 85013; break;
                    case ProductStatusAlertIDEnum.LowBattery:
                        ioRef = 85017; break;
                    case ProductStatusAlertIDEnum.CheckWrappingJam:
                        ioRef = 85018; break;
                    case ProductStatusAlertIDEnum.CheckMediaCount:
                        ioRef = 85019; break;

                    // These alerts share one base value per alert, split by consumable type. A
                    // toner cartridge adds 1 (TonerLow 75040 becomes 75041). A drum swaps in a
                    // separate 85xxx code. Any other consumable type keeps the base value.
                    case ProductStatusAlertIDEnum.PrintDeviceUnreachable:
                    case ProductStatusAlertIDEnum.PaperTray2Empty:
                    case ProductStatusAlertIDEnum.PaperTray3Empty:
                    case ProductStatusAlertIDEnum.StapleCartridgeEmpty:
                    case ProductStatusAlertIDEnum.DeviceOffline:
                    case ProductStatusAlertIDEnum.StapleCartridgeLow:
                    case ProductStatusAlertIDEnum.TonerLow:
                    case ProductStatusAlertIDEnum.NoPaper:
                    case ProductStatusAlertIDEnum.OutputBinFull:
                    case ProductStatusAlertIDEnum.IntPageCountErr:
                    case ProductStatusAlertIDEnum.ServiceModuleTurnedOff:
                    case ProductStatusAlertIDEnum.NonHpOther:
                        if (alert.ProductAlertDetails.AlertDetailsConsumableType == AlertDetailsConsumableTypeEnum.TonerCartridge)
                        {
                            ioRef += 1;
                        }
                        else if (alert.ProductAlertDetails.AlertDetailsConsumableType == AlertDetailsConsumableTypeEnum.Drum)
                        {
                            // Only nine of the twelve alerts above have a drum code.
                            // PrintDeviceUnreachable, OutputBinFull and ServiceModuleTurnedOff
                            // keep their base value for a drum.
                            switch (alert.ProductStatusAlertId)
                            {
                                case ProductStatusAlertIDEnum.PaperTray3Empty:
                                    ioRef = 85003; break;
                                case ProductStatusAlertIDEnum.NoPaper:
                                    ioRef = 85004; break;
                                case ProductStatusAlertIDEnum.DeviceOffline:
                                    ioRef = 85005; break;
                                case ProductStatusAlertIDEnum.TonerLow:
                                    ioRef = 85006; break;
                                case ProductStatusAlertIDEnum.NonHpOther:
                                    ioRef = 85007; break;
                                case ProductStatusAlertIDEnum.StapleCartridgeLow:
                                    ioRef = 85010; break;
                                case ProductStatusAlertIDEnum.PaperTray2Empty:
                                    ioRef = 85014; break;
                                case ProductStatusAlertIDEnum.StapleCartridgeEmpty:
                                    ioRef = 85015; break;
                                case ProductStatusAlertIDEnum.IntPageCountErr:
                                    ioRef = 85016; break;
                            }
                        }
                        break;

                    // Jam location picks the offset from 75065: OutputBin2 gives 75066, Transfer
                    // gives 75067, AutoDuplexRoller gives 75068, and any other location stays at
                    // 75065.
                    case ProductStatusAlertIDEnum.TrayMisinstalled:
                        ioRef += (uint)(alert.ProductAlertDetails.AlertDetailsJamLocationType == AlertDetailsJamLocationEnum.OutputBin2 ? 1 :
                                         alert.ProductAlertDetails.AlertDetailsJamLocationType == AlertDetailsJamLocationEnum.Transfer ? 2 :
                                         alert.ProductAlertDetails.AlertDetailsJamLocationType == AlertDetailsJamLocationEnum.AutoDuplexRoller ? 3 : 0);
                        break;

                    // Only a front door cover changes the value, from 75025 to 75026; every other
                    // location keeps 75025.
                    case ProductStatusAlertIDEnum.DoorCoverOpen:
                        ioRef += (uint)(alert.ProductAlertDetails.AlertDetailsDoorCoverLocationType == AlertDetailsDoorCoverLocationEnum.Front ? 1 : 0);
                        break;

                    // Tray1 gives 75172 and ManualFeed gives 75171; any other jam location keeps
                    // 75170.
                    case ProductStatusAlertIDEnum.RemoveJobFromTray1:
                        ioRef += (uint)(alert.ProductAlertDetails.AlertDetailsJamLocationType == AlertDetailsJamLocationEnum.Tray1 ? 2 :
                                        alert.ProductAlertDetails.AlertDetailsJamLocationType == AlertDetailsJamLocationEnum.ManualFeed ? 1 : 0);
                        break;
                }
            }

            // The result is 0 when StringId gave nothing and either the device is not a toner
            // device or the alert id is not in LaserXRef.
            return ioRef;
        }
    }
}
