/*
 * Names the kind of capture flow, with Undefined as the zero default.
 */
namespace IXVEVO.ExtensionsVm.ScanCapture.ViewModels
{
    public enum CurrentFlowEnum
    {
        Undefined,
        Scan,
        Camera,
        Import
    }
}
