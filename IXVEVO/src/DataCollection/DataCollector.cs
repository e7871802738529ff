/*
 * Lazily creates one shared DataCollection on first use and exposes its AlpacaId as the app's
 * instance identifier.
 */
namespace IXVEVO.DataCollection
{
    public static class DataCollector
    {
        private static DataCollection _instance;
        /// <summary>
        /// Gets the DataCollector instance
        /// </summary>
        public static DataCollection Instance => _instance ??= new DataCollection();

        /// <summary>
        /// Reading this also creates the shared instance if no earlier access has.
        /// </summary>
        public static string AppInstanceUuid => Instance.AlpacaId;
    }
}
