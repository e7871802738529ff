/*
 * Carries a printer's name, device URL and make-and-model as serializable data-contract members,
 * built from a PMPrinter with null values replaced by empty strings.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using PrintCore;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
	[DataContract]
	public class HPPmPrinter
	{
		public HPPmPrinter() { }

		public HPPmPrinter( PMPrinter printer )
		{
			Name = printer.Name ?? string.Empty;
			// A null URL object or an empty absolute string both leave DeviceUrl empty, never
			// null.
			if ( printer.DeviceUrl != null && !string.IsNullOrEmpty( printer.DeviceUrl.AbsoluteString ) )
			{
				DeviceUrl = printer.DeviceUrl.AbsoluteString.ToUpper();
			}
			else
			{
				DeviceUrl = string.Empty;
			}
			MakeAndModel = printer.MakeAndModel ?? string.Empty;
		}

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string DeviceUrl { get; set; }

		[DataMember]
		public string MakeAndModel { get; set; }
	}
}
