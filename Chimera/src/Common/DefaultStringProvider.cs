/*
 * Supplies fixed English text for a few known string IDs and otherwise builds a fallback from the
 * ID itself, with no resource lookup.
 */
using System;

namespace Chimera.Common
{
    public class DefaultStringProvider : ILocalizedStringProvider
    {
        public string GetLocalizedString(string StringID)
        {
            if (StringID == "DeviceAssignment_Any") return "Ask when Scanning";
            if (StringID == "SelectScanner") return "Select Scanner";
            if (StringID == "ShortcutName_Copy") return "_Copy";
            if (StringID == "ShortcutName_Replay") return "Replay_";
            if (StringID == "ScanStatus_Scanning") return "Scanning page {0}";
            if (StringID == "ShortcutName_ScanTo") return "Scan to {0}";

            // The fallback returns the text after the first underscore, so "Foo_Bar" gives "Bar"
            // and "A_B_C" gives "B", while an ID without an underscore comes back unchanged.
            string[] parts = StringID.Split(new char[] { '_' });
            if(parts.GetUpperBound(0) > 0)
                   return parts[1];
            return StringID;
        }
    }
}
