/*
 * Describes one software entry deserialized from a JSON array. UpgradeAppModelUtils reads Version,
 * to pick the highest entry, and FtpURL; the properties typed object accept any JSON value shape.
 */
namespace Gotham_Mac.UpgradeApp
{
	public class SwlsEntry
	{
	    public string SoftwareId { get; set; }
	    public string PID { get; set; }
	    public object ProductNumber { get; set; }
	    public string ModelName { get; set; }
	    public object lc { get; set; }
	    public object cc { get; set; }
	    public string Type { get; set; }
	    public string Identifier { get; set; }
	    public string IdentifierType { get; set; }
	    public string Version { get; set; }
	    public string MinVersion { get; set; }
	    public string Function { get; set; }
	    public string FtpURL { get; set; }
	    public object HelpURL { get; set; }
	    public object Title { get; set; }
	    public object Description { get; set; }
	}
}
