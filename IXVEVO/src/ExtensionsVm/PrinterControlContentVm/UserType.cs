/*
 * Lists user kinds, with Unknown as the zero default.
 */
namespace IXVEVO.ExtensionsVm.PrinterControlContentVm
{
	public enum UserType
	{
		Unknown,
        AppUpgrade,
        FreshInstall,
        Retargeted
    }
}
