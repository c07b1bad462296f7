using System.Threading.Tasks;

namespace VelraTro.OpenYS
{
    /// <summary>
    /// 管理<see cref="AccessToken"/>
    /// </summary>
    public interface IAccessTokenManager
    {
        /// <summary>
        /// The cached token, or a new one when none is cached or it has expired.
        /// </summary>
        Task<AccessToken> GetAccessTokenAsync();

        /// <summary>
        /// Drops the cached token and fetches a new one.
        /// </summary>
        Task<AccessToken> RefreshAccessTokenAsync();
    }
}
