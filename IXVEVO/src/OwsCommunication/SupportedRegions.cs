/*
 * Keeps two process-wide lists of region codes that the setters replace wholesale and the checks
 * test for exact membership. Both lists are static, so one set call affects every later check
 * anywhere in the process.
 */
using System;

using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.OwsCommunication
{
    public static class SupportedRegions
    {
        public static List<string> SupportedIIRegions { get; } = new List<string>();
        public static List<string> SupportedHpcRegions { get; } = new List<string>();

        /// <summary>
        /// The list is cleared before anything is added, so a null argument leaves it empty rather
        /// than keeping the old entries.
        /// </summary>
        public static void SetIIRegions(List<string> regions)
        {
            SupportedIIRegions.Clear();
            if (regions != null)
            {
                SupportedIIRegions.AddRange(regions);
            }
        }

        public static void SetHpcRegions(List<string> regions)
        {
            SupportedHpcRegions.Clear();
            if (regions != null)
            {
                SupportedHpcRegions.AddRange(regions);
            }
        }

        /// <summary>
        /// Returns false for an empty list. List.Contains uses default string equality, so "US"
        /// does not match "us", and a null region matches nothing unless null was added.
        /// </summary>
        public static bool IsCurrentRegionIInkSupported(string currentRegion)
        {
            var result = false;
            try
            {
                result = SupportedIIRegions != null && SupportedIIRegions.Count > 0 && SupportedIIRegions.Contains(currentRegion);
            }
            catch (Exception)
            {
            }
            return result;
        }

        public static bool IsCurrentRegionHpcSupported(string currentRegion)
        {
            var result = false;
            try
            {
                result = SupportedHpcRegions != null && SupportedHpcRegions.Count > 0 && SupportedHpcRegions.Contains(currentRegion);
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
