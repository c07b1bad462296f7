using System;

namespace VelraTro.OpenYS.Scope
{
    /// <summary>
    /// The API under another domain, app key and secret, with a token cache of its own.
    /// </summary>
    public interface IOpenYsScope : IDisposable
    {
        IOpenYSApi OpenYSApi { get; }
    }
}
