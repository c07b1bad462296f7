using Microsoft.Extensions.DependencyInjection;

namespace VelraTro.OpenYS.Scope
{
    /// <summary>
    /// Owns the container that its <see cref="OpenYSApi"/> comes from, and disposes it.
    /// </summary>
    public class DefaultOpenYsScope : IOpenYsScope
    {
        public DefaultOpenYsScope(ServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
            OpenYSApi = serviceProvider.GetRequiredService<IOpenYSApi>();
        }

        protected ServiceProvider ServiceProvider { get; }

        public IOpenYSApi OpenYSApi { get; }

        public void Dispose() => ServiceProvider.Dispose();
    }
}
