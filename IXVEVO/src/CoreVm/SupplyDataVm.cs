using System;
using System.Collections.Generic;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// One supply of a printer as the views show it: its colour code, level, label and outline.
    /// The device keeps the last ones read with its record, so they can be shown while it is away.
    /// </summary>
    public class SupplyDataVm
    {
        /// <summary>
        /// States in which the supply must be bought now.
        /// </summary>
        private static readonly string[] CriticalStates = { "veryLow", "veryVeryLow", "empty", "missing", "failed", "incompatible" };

        public SupplyDataVm()
        {
            SupplySupportedList = new List<string>();
        }

        public SupplyDataVm(SupplyData supply) : this()
        {
            SupplyCode = supply.SupplyColor;
            SupplyLabelCode = supply.SupplyLabelCode;
            SupplyState = supply.SupplyState;
            SupplyLevel = supply.PercentageLevelRemaining;
            if (Array.Exists(CriticalStates, s => string.Equals(s, supply.SupplyState, StringComparison.OrdinalIgnoreCase)))
            {
                SupplyOutline = SupplyStatusOutlineEnum.Critical;
            }
            else if (string.Equals("low", supply.SupplyState, StringComparison.OrdinalIgnoreCase))
            {
                SupplyOutline = SupplyStatusOutlineEnum.Reorder;
            }
            else
            {
                SupplyOutline = SupplyStatusOutlineEnum.Normal;
            }
        }

        /// <summary>
        /// The marker colour of the supply, such as "black" or "cyanMagentaYellow".
        /// </summary>
        public string SupplyCode { get; set; }

        public string SupplyLabelCode { get; set; }

        public string SupplyState { get; set; }

        /// <summary>
        /// Percentage of the supply remaining.
        /// </summary>
        public double SupplyLevel { get; set; }

        public SupplyStatusOutlineEnum SupplyOutline { get; set; }

        /// <summary>
        /// The cartridges that fit; empty when the printer names none.
        /// </summary>
        public List<string> SupplySupportedList { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as SupplyDataVm;
            return other != null && other.SupplyCode == SupplyCode && other.SupplyLabelCode == SupplyLabelCode
                   && other.SupplyState == SupplyState && other.SupplyLevel.Equals(SupplyLevel);
        }

        public override int GetHashCode()
        {
            return (SupplyCode ?? string.Empty).GetHashCode() ^ SupplyLevel.GetHashCode();
        }
    }
}
