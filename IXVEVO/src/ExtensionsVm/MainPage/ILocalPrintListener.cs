using System.Threading.Tasks;

namespace IXVEVO.ExtensionsVm.MainPage
{
    /// <summary>
    /// The listener on this computer that takes print jobs from a printer driver which hands them
    /// to the app (the PLS platforms UPD_CUSTOMPDF_V1/V2). The host registers it in the container;
    /// the main page switches it on for such a printer and off for the others.
    /// </summary>
    public interface ILocalPrintListener
    {
        Task Initialize();

        void DeInitialize();
    }
}
