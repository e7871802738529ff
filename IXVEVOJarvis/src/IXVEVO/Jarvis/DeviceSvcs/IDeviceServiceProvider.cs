/*
 * Bundles the four protocol handlers (base transport, LEDM, CDM and IPP) behind one interface, so
 * device operations take a single dependency; DeviceServiceProvider only holds the instances it is
 * constructed with.
 */
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    /// <summary>
    /// The protocol handlers that device operations use.
    /// </summary>
    public interface IDeviceServiceProvider
    {
        IBaseProtocolProvider Protocol { get; }

        ILedmHandler Ledm { get; }

        ICdmHandler Cdm { get; }

        IIppProtocol Ipp { get; }
    }

    public class DeviceServiceProvider : IDeviceServiceProvider
    {
        /// <summary>
        /// Stores the arguments as given, with no null checks, so a missing handler shows up only
        /// when it is first used.
        /// </summary>
        public DeviceServiceProvider(IBaseProtocolProvider protocol, ILedmHandler ledm, ICdmHandler cdm, IIppProtocol ipp)
        {
            Protocol = protocol;
            Ledm = ledm;
            Cdm = cdm;
            Ipp = ipp;
        }

        public IBaseProtocolProvider Protocol { get; }

        public ILedmHandler Ledm { get; }

        public ICdmHandler Cdm { get; }

        public IIppProtocol Ipp { get; }
    }
}
