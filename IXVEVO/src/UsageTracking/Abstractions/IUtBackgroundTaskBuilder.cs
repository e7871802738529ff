using System.Threading.Tasks;

namespace IXVEVO.UsageTracking.Abstractions
{
    public interface IUtBackgroundTaskBuilder
    {
        /// <summary>
        /// Register the periodical background task
        /// </summary>
        Task<bool> RegisterAsync();

        /// <summary>
        /// Register the periodical background task
        /// </summary>
        Task<bool> RegisterAsync(uint freshnessTime);

        /// <summary>
        /// Unregister the registered background task.
        /// </summary>
        Task UnregisterAsync();

        /// <summary>
        /// Call from other app to check if UT registration got updated, and then call RegisterAsync()
        /// </summary>
        Task CheckForUtRegistrationUpdateAsync();

        /// <summary>
        /// Call from other app to check if UT registration override, and then call RegisterAsync()
        /// </summary>
        Task CheckForUtRegistrationOverrideAsync();
    }
}
