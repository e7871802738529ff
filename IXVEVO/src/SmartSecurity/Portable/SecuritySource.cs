/*
 * SecuritySource lists origin values; Undefined is 0 and is the default.
 */
using Newtonsoft.Json;

namespace IXVEVO.SmartSecurity.Portable
{
    public enum SecuritySource
    {
        Undefined,
        Flyout,
        HomeTile
    }
}
