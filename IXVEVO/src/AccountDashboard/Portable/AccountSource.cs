/*
 * Enumerates account sources, with Undefined as the default zero value.
 */
namespace IXVEVO.AccountDashboard.Portable
{
    public enum AccountSource
    {
        Undefined,
        Flyout,
        HomeTile,
    }
}
