/*
 * Live address result. When the request fails, only AccessToken is set and Url stays null.
 */
using VelraTro.Model;

namespace VelraTro.OpenYS.Responses
{
    /// <summary>
    /// 播放地址
    /// </summary>
    public class LiveAddressResponse : IResponse, IEntity
    {
        public string Id { get; set; }

        /// <summary>
        /// 直播地址
        /// </summary>
        public string Url { get; set; }

        public string AccessToken { get; set; }

        public string ExpireTime { get; set; }

    }
}
