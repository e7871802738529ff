/*
 * Declares a service that takes a device's make and model, serial number, product number and
 * region, reports whether the device is enrolled, and fetches its service-management info.
 */
using System.Threading.Tasks;

namespace IXVEVO.SuppliesSubscription.Abstractions
{
	/// <summary>
	/// Shared constants: the JSON media type and a relative API path.
	/// </summary>
	public static class Conventions {
		public const string DATA_TYPE_JSON = "application/json";
		public const string SERVICE_MGMT = "/api/v1/servicemanagement";
	}

	public interface IAutoReplenishmentService
	{
		Task<bool> IsDeviceEnrolled(string deviceMakeAndModel, string deviceSerialNumber, string deviceProductNumber, string deviceRegion);
		Task<ServiceManagementInfo> GetServiceManagementInfo(string deviceMakeAndModel, string deviceSerialNumber, string deviceProductNumber, string deviceRegion);
	}
}
