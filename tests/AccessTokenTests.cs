/*
 * Checks the token manager against the Platform helper. The first call fetches a token with the
 * app key and secret, and later calls reuse the cache until a refresh. A token with 30 seconds
 * left, or one already expired, is fetched again. A non-200 code becomes YSResponseException, and
 * code 10002 also drops the cached entry.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace VelraTro.OpenYS.Tests
{
    public class AccessTokenTests
    {
        /// <summary>
        /// The key under which the manager keeps its token in ICache; the tests write and inspect
        /// this entry directly as JSON bytes.
        /// </summary>
        private const string AccessTokenCacheKey = "OpenYS:AccessToken";

        [Fact]
        public async Task TokenIsFetchedWithKeyAndSecretCachedAndRefreshedOnDemand()
        {
            var platform = new Platform();
            var manager = platform.CreateServices().GetRequiredService<IAccessTokenManager>();

            var first = await manager.GetAccessTokenAsync();
            var cached = await manager.GetAccessTokenAsync();
            // Refresh skips the cache, so token-2 comes from a second fetch and then replaces
            // token-1 for later calls.
            var refreshed = await manager.RefreshAccessTokenAsync();

            Assert.Equal("token-1", first.Value);
            Assert.Equal("token-1", cached.Value);
            Assert.Equal("token-2", refreshed.Value);
            Assert.Equal("token-2", (await manager.GetAccessTokenAsync()).Value);
            var form = platform.FormsTo(Platform.TokenPath)[0];
            Assert.Equal("key", form["appKey"]);
            Assert.Equal("secret", form["appSecret"]);
            // Two requests in all, because the second GetAccessTokenAsync call was served from the
            // cache.
            Assert.Equal(2, platform.Requests.Count);
        }

        [Fact]
        public async Task TokenWithinAMinuteOfExpiryIsNotCached()
        {
            // An expiry 30 seconds away falls inside the minute's margin, so neither call keeps
            // the token and each one fetches.
            var platform = new Platform { Answer = (path, form) => Platform.Token("short", DateTimeOffset.UtcNow.AddSeconds(30)) };
            var api = platform.CreateApi();

            await api.GetAccessTokenAsync();
            await api.GetAccessTokenAsync();

            Assert.Equal(2, platform.Requests.Count);
        }

        [Fact]
        public async Task ExpiredCachedTokenIsFetchedAgain()
        {
            var platform = new Platform();
            var services = platform.CreateServices();
            // The stored token is expired, yet its cache entry is still alive, so only the
            // manager's own check of the timestamp forces the fetch.
            await StoreExpiredTokenAsync(services.GetRequiredService<ICache>());

            var token = await services.GetRequiredService<IOpenYSApi>().GetAccessTokenAsync();

            Assert.Equal("token-1", token.Value);
            Assert.Single(platform.Requests);
        }

        [Theory]
        [InlineData("10030", true)]
        [InlineData("10002", false)]
        public async Task CodeOtherThan200IsYSResponseExceptionAnd10002DropsTheCachedToken(string code, bool stillCached)
        {
            var platform = new Platform { Answer = (path, form) => Platform.Fail(code) };
            var services = platform.CreateServices();
            var cache = services.GetRequiredService<ICache>();
            await StoreExpiredTokenAsync(cache);

            var ex = await Assert.ThrowsAsync<YSResponseException>(() => services.GetRequiredService<IOpenYSApi>().GetAccessTokenAsync());

            Assert.Equal(int.Parse(code), ex.Code);
            Assert.Equal($"failed {code}", ex.Msg);
            // For 10030 the stored entry survives, and for 10002 it is removed.
            Assert.Equal(stillCached, await cache.RetrieveAsync<byte[]>(AccessTokenCacheKey) != null);
        }

        [Fact]
        public async Task BodyWithoutCodeIsArgumentException()
        {
            // A body with no code field at all gives ArgumentException, not YSResponseException.
            var platform = new Platform { Answer = (path, form) => "{\"msg\":\"no code\"}" };

            await Assert.ThrowsAsync<ArgumentException>(() => platform.CreateApi().GetAccessTokenAsync());
        }

        /// <summary>
        /// A token past its expiry, in a cache entry that lives on for an hour.
        /// </summary>
        private static Task StoreExpiredTokenAsync(ICache cache)
        {
            // Value and ExpireTimeStamp in Unix milliseconds, five minutes (300,000 ms) in the
            // past.
            var bytes = JsonSerializer.SerializeToUtf8Bytes(new { Value = "expired", ExpireTimeStamp = DateTimeOffset.UtcNow.AddMinutes(-5).ToUnixTimeMilliseconds() });
            return cache.StoreAsync(AccessTokenCacheKey, bytes, DateTime.Now.AddHours(1));
        }
    }
}
