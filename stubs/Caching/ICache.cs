// Replacement: the ICache that the library calls is served by no package, so this stands in for it.
using System;
using System.Threading.Tasks;

namespace Microsoft.Extensions.Caching
{
    /// <summary>
    /// A key-value cache whose entries expire at an absolute time.
    /// </summary>
    public interface ICache
    {
        void Remove(string key);

        /// <summary>
        /// The stored value, or default when the key is missing or has expired.
        /// </summary>
        Task<T> RetrieveAsync<T>(string key);

        Task StoreAsync<T>(string key, T value, DateTime absoluteExpiration);
    }
}
