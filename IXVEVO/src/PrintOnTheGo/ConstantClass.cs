/*
 * Holds the Roam base URL, read from the per-server conventions singleton, and the API path
 * prefix.
 */
using Foundation;
using IXVEVO.ExtensionsVm.Conventions;

namespace PrintOnTheGo
{
	public static class ConstantClass
    {
    	public static string ROAM_URL = CommonConventionsPerServer.Singleton.ROAM_URL;

    	public static string ROAM_API_VERSION = "api/v1/";
    }
}
