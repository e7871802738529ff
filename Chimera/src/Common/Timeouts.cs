/*
 * Holds shared timeout values, which are set once in the static constructor and read-only
 * everywhere else.
 */
namespace Chimera.Common
{
    //Central location for settings go/hangtime limits
    internal static class Timeouts
    {
        /// <summary>
        /// The setters are private, so only the static constructor assigns these, from 10000 for
        /// ShortTimeout up to 400000 for ExtraLongTimeout.
        /// </summary>
        public static int ShortTimeout { get; private set; }
        public static int StandardTimeout { get; private set; }
        public static int LongTimeout { get; private set; }
        public static int ExtraLongTimeout { get; private set; }

        static Timeouts()
        {
            ShortTimeout = 10000;
            StandardTimeout = 30000;
            LongTimeout = 45000;
            ExtraLongTimeout = 400000;
        }
    }
}
