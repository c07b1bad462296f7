// Replacement: an ICache that hands on to IMemoryCache.
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;

namespace Microsoft.Extensions.Caching
{
    /// <summary>
    /// <see cref="ICache"/> over <see cref="IMemoryCache"/>.
    /// </summary>
    public class DefaultCache : ICache
    {
        public DefaultCache(IMemoryCache memoryCache)
        {
            MemoryCache = memoryCache;
        }

        protected IMemoryCache MemoryCache { get; }

        public void Remove(string key) => MemoryCache.Remove(key);

        public Task<T> RetrieveAsync<T>(string key) => Task.FromResult(MemoryCache.Get<T>(key));

        public Task StoreAsync<T>(string key, T value, DateTime absoluteExpiration)
        {
            MemoryCache.Set(key, value, new DateTimeOffset(absoluteExpiration));
            return Task.CompletedTask;
        }
    }
}
