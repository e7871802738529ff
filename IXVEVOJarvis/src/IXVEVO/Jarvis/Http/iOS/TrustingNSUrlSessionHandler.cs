using Foundation;

namespace IXVEVO.Jarvis.Http.iOS
{
    /// <summary>
    /// The system's URL session handler for talking to printers: their https certificates are
    /// signed by themselves, so certificate errors are let through.
    /// </summary>
    public class TrustingNSUrlSessionHandler : NSUrlSessionHandler
    {
        public TrustingNSUrlSessionHandler(bool useProxy)
        {
            UseProxy = useProxy;
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => true;
        }
    }
}
