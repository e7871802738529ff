namespace IXVEVO.Jarvis.DeviceSvcs.Cdm
{
    /// <summary>
    /// The printer's CDM security service (remote authentication); a printer that lists it is a
    /// CDM printer.
    /// </summary>
    public interface IRemoteAuthHelper
    {
    }
}
