/*
 * Makes a disposable scope that runs the API under other options.
 */
using VelraTro.OpenYS.Options;

namespace VelraTro.OpenYS.Scope
{
    public interface IOpenYsScopeFactory
    {
        IOpenYsScope CreateScope(YSOptions options);
    }
}
