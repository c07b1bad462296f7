using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using VelraTro.OpenYS.Options;

namespace VelraTro.OpenYS.Scope
{
    /// <summary>
    /// Builds each scope a container of its own through
    /// <see cref="OpenYSServiceCollectionExtensions.AddOpenYS"/> under the scope's options, so it
    /// keeps its own token. Its requests still pass through this container's logging and
    /// "ys_backchannel" handlers.
    /// </summary>
    public class DefaultOpenYsScopeFactory : IOpenYsScopeFactory
    {
        public DefaultOpenYsScopeFactory(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        protected IServiceProvider ServiceProvider { get; }

        public virtual IOpenYsScope CreateScope(YSOptions options)
        {
            var handlerFactory = ServiceProvider.GetRequiredService<IHttpMessageHandlerFactory>();
            var services = new ServiceCollection();
            services.AddSingleton(ServiceProvider.GetRequiredService<ILoggerFactory>());
            services.AddOpenYS(scopeOptions =>
            {
                scopeOptions.Domain = options.Domain;
                scopeOptions.AppKey = options.AppKey;
                scopeOptions.AppSecret = options.AppSecret;
            }).ConfigurePrimaryHttpMessageHandler(() => handlerFactory.CreateHandler("ys_backchannel"));

            return new DefaultOpenYsScope(services.BuildServiceProvider());
        }
    }
}
