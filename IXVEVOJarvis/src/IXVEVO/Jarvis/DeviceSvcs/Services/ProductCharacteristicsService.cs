using System;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.DeviceSvcs.Services
{
    /// <summary>
    /// Tells which printer models the application supports.
    /// </summary>
    public interface IProductCharacteristicsService
    {
        Task<bool> IsModelSupported(string modelName);
    }

    /// <summary>
    /// The application supports the maker's own printers: a model name (or model series name)
    /// that begins with the maker's name.
    /// </summary>
    public class ProductCharacteristicsService : IProductCharacteristicsService
    {
        public const string Maker = "IXVEVO";

        public Task<bool> IsModelSupported(string modelName)
        {
            return Task.FromResult(!string.IsNullOrWhiteSpace(modelName)
                && modelName.Trim().StartsWith(Maker + " ", StringComparison.OrdinalIgnoreCase));
        }
    }
}
