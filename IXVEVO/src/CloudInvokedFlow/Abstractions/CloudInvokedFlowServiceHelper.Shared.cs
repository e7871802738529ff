using System;
namespace IXVEVO.CloudInvokedFlow.Abstractions
{
    /// <summary>
    /// Container class to hold analystics data of SSID worflow.
    /// </summary>
    public class SsidAnalaticsData
    {
        /// <summary>
        /// Gets or sets the user choice
        /// </summary>
        /// <value>The user choice.</value>
        public CloudInvokedFlowIds userChoice { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [new ssid found].
        /// </summary>
        /// <value><c>true</c> if [new ssid found]; otherwise, <c>false</c>.</value>
        public bool newSsidFound { get; set; }
        /// <summary>
        /// Gets or sets the fix result.
        /// </summary>
        /// <value>The fix result.</value>
        public string fixResult { get; set; }
        /// <summary>
        /// Gets or sets the failure context.
        /// </summary>
        /// <value>The failure context.</value>
        public string failureContext { get; set; }
        /// <summary>
        /// Gets or sets whether the printer was discovered.
        /// </summary>
        /// <value>The printer discovered value.</value>
        public string printerDiscovered { get; set; }
        /// <summary>
        /// Gets or sets the printer IP
        /// </summary>
        /// <value>The printer IP</value>
        public string ipAddress { get; set; }
        /// <summary>
        /// Gets or sets the final computer SSID.
        /// </summary>
        /// <value>The final computer SSID.</value>
        public string finalComputerSsid { get; set; }
        /// <summary>
        /// Gets or sets the final printer SSID.
        /// </summary>
        /// <value>The final printer SSID.</value>
        public string finalPrinterSsid { get; set; }
        /// <summary>
        /// Gets or sets the decoded payload.
        /// </summary>
        /// <value>The decoded payload.</value>
        public string payload { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="SsidAnalaticsData"/> class.
        /// </summary>
        public SsidAnalaticsData()
        {

        }

       /// <summary>
       /// Converts the Analytics Data to string to send in Cloud Self Heal Result call
       /// </summary>
       /// <returns>The <see cref="System.String"/>.</returns>
        public override string ToString()
        {
            // Produces comma-separated JSON members with no surrounding braces so they can be
            // spliced into another object. Values are not escaped, so a quote in an SSID or
            // context string breaks the JSON. newSsidFound is written as "True" or "False".
            return $"\"userChoice\":\"{userChoice.ToString()}\",\"newSsidFound\":\"{newSsidFound}\",\"fixResult\":\"{fixResult}\"," +
                $"\"failureContext\":\"{failureContext}\",\"printerDiscovered\":\"{printerDiscovered}\"," +
                $"\"ipAddress\":\"{ipAddress}\",\"finalComputerSsid\":\"{finalComputerSsid}\",\"finalPrinterSsid\":\"{finalPrinterSsid}\"";
        }
    }
}
