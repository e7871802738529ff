using System.Collections.Generic;
using IXVEVO.CloudInvokedFlow;

namespace IXVEVO.CloudInvokedFlow.Abstractions
{

	/// <summary>
	/// Passes the SSID information between Computer VM and SS Orchestrator
	/// </summary>
	public class CifSsidChangeArgs
	{
        /// <summary>
        /// Gets or sets the printer name.
        /// </summary>
        /// <value>The name of the printer.</value>
        public string PrinterName { get; set; }
        /// <summary>
        /// Gets or sets the printer uuid.
        /// </summary>
        /// <value>The printer uuid.</value>
        public string PrinterUuid { get; set; }
        /// <summary>
        /// Gets or sets the printer SSID
        /// </summary>
        /// <value>The printer SSID.</value>
        public string PrinterSsid { get; set; }
        /// <summary>
        /// Gets or sets the computer's new ssid.
        /// </summary>
        /// <value>The computer SSID.</value>
        public string ComputerSsid { get; set; }
        /// <summary>
        /// Gets or sets the printer ip.
        /// </summary>
        /// <value>The printer ip.</value>
        public string PrinterIp{ get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="IXVEVO.CloudInvokedFlow.Abstractions.CifSsidChangeArgs"/> class.
		/// </summary>
		public CifSsidChangeArgs()
		{
		}
	}

    /// <summary>
    /// Arguments passed with a cloud invoked flow extension command
    /// </summary>
    public class CIFExtCommandEventArgs
    {
        /// <summary>
        /// Gets or sets the cif helper.
        /// </summary>
        /// <value>The cif helper.</value>
        public ICloudInvokedFlowHelper CifHelper { get; set; }

        /// <summary>
        /// Gets or sets the launch parameter map.
        /// </summary>
        /// <value>The launch parameter map.</value>
        public Dictionary<string, string> LaunchParamMap { get; set; }
        /// <summary>
        /// Gets or sets the launch parameter string eg. cloudinvokedFlow=wireless_setup;productNum=...;productName=...;printerName=...;printerUUID=uuid:...;printerNetworkSsid=...;accessPointSsid=...
        /// </summary>
        /// <value>The launch parameter.</value>
        public string LaunchParam { get; set; }
    }
}
