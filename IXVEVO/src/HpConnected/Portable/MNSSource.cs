/*
 * MNSSource lists where an action comes from. An unset field reads as Undefined, which is 0.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

namespace HpConnected.Portable
{
	public enum MNSSource
	{
		Undefined,
		HomeTile,
		SupplyLevels,
		PrinterStatus,
		SupplyDetails,
		MnsFallback,
		Toast,
		JWebJumpID,
		Deeplink
	}
}
