/*
 * Declares the XML types of the scan operations as empty classes that fix only the wdp/scan
 * namespace. They pair up as request and response for scanner elements, ticket validation, job
 * creation and job cancel, and one request for RetrieveImage.
 */
namespace Chimera.Common.Serialization.WdpScan {
    using System.Xml.Serialization;

    // WS-Scan (wdp/scan) request and response elements that the SOAP envelope's body can hold.

    [XmlType(Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan")]
    public class GetScannerElementsRequestType {
    }

    [XmlType(Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan")]
    public class GetScannerElementsResponseType {
    }

    [XmlType(Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan")]
    public class ValidateScanTicketRequestType {
    }

    [XmlType(Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan")]
    public class ValidateScanTicketResponseType {
    }

    [XmlType(Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan")]
    public class CreateScanJobRequestType {
    }

    [XmlType(Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan")]
    public class CreateScanJobResponseType {
    }

    [XmlType(Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan")]
    public class CancelJobRequestType {
    }

    [XmlType(Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan")]
    public class CancelJobResponseType {
    }

    /// <summary>
    /// RetrieveImage's reply is not read through a class here; SoapDimeHelper takes the image bytes
    /// out of its DIME records instead.
    /// </summary>
    [XmlType(Namespace="http://schemas.microsoft.com/windows/2006/08/wdp/scan")]
    public class RetrieveImageRequestType {
    }
}
