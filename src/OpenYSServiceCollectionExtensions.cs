using System;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using VelraTro.OpenYS.Options;
using VelraTro.OpenYS.Scope;

namespace VelraTro.OpenYS
{
    public static class OpenYSServiceCollectionExtensions
    {
        /// <summary>
        /// Registers <see cref="IOpenYSApi"/>, its token manager, cache and scope factory under the
        /// options that <paramref name="configure"/> sets. Returns the builder of the
        /// "ys_backchannel" client, whose base address is <see cref="YSOptions.Domain"/>.
        /// </summary>
        public static IHttpClientBuilder AddOpenYS(this IServiceCollection services, Action<YSOptions> configure)
        {
            services.Configure(configure);
            services.AddMemoryCache();
            services.TryAddSingleton<ICache, DefaultCache>();
            services.TryAddSingleton<IAccessTokenManager, DefaultAccessTokenManager>();
            services.TryAddSingleton<IOpenYSApi, DefaultOpenYSApi>();
            services.TryAddSingleton<IOpenYsScopeFactory, DefaultOpenYsScopeFactory>();
            return services.AddHttpClient("ys_backchannel", (serviceProvider, client) =>
            {
                client.BaseAddress = new Uri(serviceProvider.GetRequiredService<IOptionsMonitor<YSOptions>>().CurrentValue.Domain);
            });
        }
    }
}
