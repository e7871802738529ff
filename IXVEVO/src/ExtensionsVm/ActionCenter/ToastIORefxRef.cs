/*
 * Maps toast message names to lists of unsigned integer codes and looks those lists up by name.
 * The table is built once, when the class is first used, and ToastIORefs only reads it. A code can
 * appear under more than one name, and one list can hold the same code more than once.
 */
using System;
using System.Collections.Generic;
using static IXVEVO.ExtensionsVm.ActionCenter.ToastIORefxRef;

namespace IXVEVO.ExtensionsVm.ActionCenter
{
    /// <summary>
    /// The table's keys are compared with the dictionary's default string comparer, so lookups are
    /// ordinal and case-sensitive: "DoorOpen" matches, "dooropen" does not.
    /// </summary>
    class ToastIORefxRef
    {
        //The mapping of ToastID's to ToastIOref's
        public static readonly Dictionary<string, List<UInt32>> xRef = new Dictionary<string, List<UInt32>>
        {
            {"AttentionRequired", new List<UInt32> {65955, 65983, 65984, 65985, 65986, 65994, 65956, 65957, 65988,
            65958, 65713, 65959, 65962, 65711, 65989, 65963, 65964, 65974, 65975, 65976, 65977, 65978, 65979, 65980, 65981, 65982,
            65990, 65943, 65579, 66012, 65578, 65566, 65946, 66007, 65946, 66007, 65947, 65726, 65946, 66007, 66074, 65993}},
            {"DoorOpen", new List<UInt32> {65568, 65568, 65568, 65724, 65969, 65970, 65725, 65760, 65902, 66022,  65869}},
            {"CoverOpen", new List<UInt32>(){} },
            {"MarkerSupplyEmpty", new List<UInt32> {65539, 65674, 65782}},
            {"MarkerSupplyLow", new List<UInt32> {65557, 65681, 65834, 65802, 65558, 65682, 65669, 65698, 66086, 65847,
            65546, 65776, 65831, 65672, 65916, 65805, 66039, 66040, 66041, 66042, 66085, 65764, 65801, 65848}},
            {"MediaEmpty", new List<UInt32> {65583, 65582, 65564, 65888, 65728, 65729, 65730,  66032, 66033}},
            {"MediaJam", new List<UInt32> {65585, 65584, 65563, 65703, 65942, 65946, 66007, 66025, 66026, 66027, 66028,
            66029, 66030}},
            {"MediaLow", new List<UInt32> {66081}},
            {"MediaNeeded", new List<UInt32> {66090, 65867, 65867, 65803, 65921, 66031}},
            {"Jam", new List<UInt32>(){} },
            {"None", new List<UInt32>(){} },
            {"Paused", new List<UInt32>(){} },
            {"OutputAreaAlmostFull", new List<UInt32>(){} },
            {"OutputAreaFull", new List<UInt32> {65757, 65991, 66087}},
            {"MemoryOut", new List<UInt32> {66037, 66038, 65670}},
            {"MarkerSupplyCounterfeitQuestion", new List<UInt32> {65592, 65685, 65838}},
            {"MarkerSupplyFailure", new List<UInt32> {65542, 65675, 65829}},
            {"MarkerSupplyMissing", new List<UInt32> {65537, 65769, 65827, 65589, 65690, 66034}},
            {"MarkerSupplyIncompatible", new List<UInt32> {65543, 65676, 65830, 65590, 65591, 65688, 65598, 65689, 65842, 66084}},
            {"MarkerSupplySetupNeeded", new List<UInt32> {65590}},
            {"MarkerSupplyUpgradable", new List<UInt32> {65549, 65677}},
            {"MarkerSupplyNonHP", new List<UInt32> {65559, 65683, 65835, 66036}},
            {"MarkerSupplyGenuine", new List<UInt32> {65561, 65684, 65836, 65862, 66006, 65766, 65794, 65796, 65844, 65850, 65851, 65849}},
            {"StartupRoutineFailed", new List<UInt32> {65599}},
            {"InReserveMode", new List<UInt32> {65603, 65691, 65604, 65692, 65618, 65696, 65619, 65697, 65783, 65784, 65785, 65786}},
            {"MediaMismatch", new List<UInt32> {65716, 65717, 65573, 65701, 65573, 65936, 66060, 66061, 65905}},
            {"CarriageStall", new List<UInt32> {65726, 65946, 65943, 66007, 65947, 65579, 66012, 65578, 65566, 65946}},
            {"SensorError", new List<UInt32> {65541, 66023, 65907, 65800, 65610, 65736, 66021}},
            {"Unavailable", new List<UInt32>(){}},
        };

        /// <summary>
        /// Returns the list stored for sToastMessage, or null when the name is not a key. A null
        /// argument throws ArgumentNullException from ContainsKey instead of returning null.
        /// </summary>
        public static List<UInt32> ToastIORefs(string sToastMessage)
        {
            // Checking first keeps the indexer from throwing KeyNotFoundException for an unknown
            // name.
            if (xRef.ContainsKey(sToastMessage))
            {
                // This is the stored list itself, shared by every caller. The table is readonly
                // only as a reference, so a caller that edits the returned list changes later
                // lookups for that name.
                return (List<UInt32>)xRef[sToastMessage];
            }
            // Unknown names get null, while known names with no codes, such as "Jam", get an empty
            // list, so callers must handle both.
            return null;
        }

    }
}
