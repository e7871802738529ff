/*
 * Declares three dashboard kinds, numbered zero to two.
 */
namespace Gotham_Mac
{
    public enum DashboardType
    {
        Accounts = 0,
        Supplies = 1,
        AccountsNotification = 2
    }
}
