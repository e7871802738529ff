/*
 * Holds the version string deserialized from the update server's JSON.
 */
namespace Gotham_Mac.UpgradeApp
{
	public class ServerVersion
	{
	    public string Version { get; set; }
	}
}
