/*
 * Obtains and caches the access token. GetAccessTokenAsync reads the cache first. On a miss, an
 * unreadable entry or an expired token, it posts the app key and secret to the token endpoint,
 * checks the code field, builds an AccessToken from data and stores it as JSON bytes.
 * RefreshAccessTokenAsync clears the cache key before calling GetAccessTokenAsync, which forces a
 * server fetch. That key is the only state shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using VelraTro.OpenYS.Options;

namespace VelraTro.OpenYS
{
    public class DefaultAccessTokenManager : IAccessTokenManager
    {
        /// <summary>
        /// A single fixed key, so every instance using the same ICache shares one cached token.
        /// </summary>
        protected const string AccessTokenCacheKey = "OpenYS:AccessToken";

        public DefaultAccessTokenManager(
            IServiceProvider serviceProvider,
            IOptionsMonitor<YSOptions> options,
            ILoggerFactory loggerFactory,
            ICache cache,
            IHttpClientFactory httpClientFactory)
        {
            ServiceProvider = serviceProvider;
            OptionsMonitor = options;
            Cache = cache;
            Logger = loggerFactory.CreateLogger(GetType().FullName);
            // The token endpoint below is a relative path, so this named client needs a base
            // address from its registration.
            BackChannel = httpClientFactory.CreateClient("ys_backchannel");
        }

        protected IOptionsMonitor<YSOptions> OptionsMonitor { get; }
        protected ICache Cache { get; }

        protected ILogger Logger { get; }

        /// <summary>
        /// 直接从<see cref="IOptionsMonitor{TOptions}"/>获取配置
        /// </summary>
        protected virtual YSOptions Options { get => OptionsMonitor.CurrentValue; }

        protected virtual HttpClient BackChannel { get; }

        public IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// 获取<see cref="AccessToken"/>
        /// </summary>
        public virtual async Task<AccessToken> GetAccessTokenAsync()
        {
            var accessToken = await GetAccessTokenFromCacheAsync();
            // A null result covers both a missing and an unreadable cache entry, and either one
            // falls through to a server fetch.
            if (accessToken != null && !accessToken.IsExpired)
            {
                return accessToken;
            }

            var parameters = new Dictionary<string, string>()
            {
                {"appKey", Options.AppKey },
                {"appSecret", Options.AppSecret },
            };

            var response = await BackChannel.PostAsync("/api/lapp/token/get", new FormUrlEncodedContent(parameters));
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            Logger.LogDebug("GetAccessToken Server Response received");

            using var payload = JsonDocument.Parse(content);

            // 获取服务器返回的json，检查返回的数据，若错误则抛出异常
            EnsureYSSuccessStatusCode(payload);

            // GetProperty throws KeyNotFoundException if data, accessToken or expireTime is
            // missing. expireTime must be a JSON number, read as a Unix millisecond timestamp.
            var dataElement = payload.RootElement.GetProperty("data");
            var token = dataElement.GetProperty("accessToken");
            var expireTime = dataElement.GetProperty("expireTime");
            accessToken = new AccessToken(token.GetString(), expireTime.GetInt64());
            await CacheAccessTokenAsync(accessToken);

            return accessToken;
        }

        /// <summary>
        /// 刷新<see cref="AccessToken"/>
        /// </summary>
        public virtual Task<AccessToken> RefreshAccessTokenAsync()
        {
            // Removing the entry first makes the lookup inside GetAccessTokenAsync miss, so it
            // goes to the server.
            Cache.Remove(AccessTokenCacheKey);
            return GetAccessTokenAsync();
        }

        protected virtual async Task<AccessToken> GetAccessTokenFromCacheAsync()
        {
            var bytes = await Cache.RetrieveAsync<byte[]>(AccessTokenCacheKey);
            if (bytes == null)
            {
                return null;
            }

            try
            {
                using var cached = JsonDocument.Parse(bytes);
                var root = cached.RootElement;
                return new AccessToken(root.GetProperty(nameof(AccessToken.Value)).GetString(), root.GetProperty(nameof(AccessToken.ExpireTimeStamp)).GetInt64());
            }
            catch (Exception ex) when (ex is JsonException || ex is KeyNotFoundException || ex is InvalidOperationException)
            {
                return null;
            }
        }

        protected virtual async Task CacheAccessTokenAsync(AccessToken accessToken)
        {
            // Serialized without a naming policy, so the keys are Value and ExpireTimeStamp,
            // matching the nameof lookups in GetAccessTokenFromCacheAsync.
            var bytes = JsonSerializer.SerializeToUtf8Bytes(new { accessToken.Value, accessToken.ExpireTimeStamp });
            // The entry expires one minute before the token does: a token expiring at 10:00 local
            // time is stored until 09:59.
            await Cache.StoreAsync<byte[]>(AccessTokenCacheKey, bytes, accessToken.ExpireTime.AddMinutes(-1));
        }

        /// <summary>
        /// Expects code as a JSON string. "200" returns normally. Any other value throws
        /// YSResponseException with msg, which is empty when absent. A missing code throws
        /// ArgumentException.
        /// </summary>
        protected void EnsureYSSuccessStatusCode(JsonDocument payload)
        {
            var root = payload.RootElement;
            if (root.TryGetProperty("code", out var codeElement))
            {
                var code = int.Parse(codeElement.GetString());
                // 请求成功
                if (code == 200)
                {
                    return;
                }

                // token超时
                if (code == 10002)
                {
                    // Clears the cached token only. Calling RefreshAccessTokenAsync here would
                    // re-enter GetAccessTokenAsync, which is the method running this check.
                    Cache.Remove(AccessTokenCacheKey);
                }

                var msg = string.Empty;
                if (root.TryGetProperty("msg", out var msgElement))
                {
                    msg = msgElement.GetString();
                }

                Logger.LogDebug($"获取accesstoken失败！ code:{code}  msg:{msg}");
                throw new YSResponseException("获取accesstoken失败！", code, msg);
            }

            throw new ArgumentException("payload中不包含code属性，请检查payload的值");
        }
    }
}
