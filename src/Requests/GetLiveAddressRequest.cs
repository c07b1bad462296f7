using System;

using VelraTro.Model;

namespace VelraTro.OpenYS.Requests
{
    /// <summary>
    /// 播放地址
    /// </summary>
    public class GetLiveAddressRequest : IRequest, IEntity
    {
        /// <summary>
        /// 设备序列号,存在英文字母的设备序列号，字母需为大写
        /// </summary>
        public string DeviceSerial { get; set; }

        /// <summary>
        /// 通道号, 设备通道号
        /// </summary>
        public int ChannelNo { get; set; }

        /// <summary>
        /// 5 Hls
        /// </summary>
        public int Protocol { get; set; }

        /// <summary>
        /// 当返回视频加密设备视频地址的时候，需要携带设备验证码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 有效期单位s
        /// 1. 0为长期
        /// 2. 未设置取默认（hls、ezopen:1800s, rtmp 7200s）
        /// 3. 为开启token鉴权的用户默认只能设置90s有效，为发版的专属域名用户默认为60天有效
        /// </summary>
        public int ExpireTime { get; set; }

        /// <summary>
        /// 播放地址类型
        /// 1. live，预览播放（默认值）
        /// 2. localRecord，本地录像播放
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// live/standard 流畅，realTime 实时，hd 高清
        /// </summary>
        public int Quality { get; set; }

        /// <summary>
        /// 开始播放时间
        /// 格式：yyyy-MM-dd HH:mm:ss
        /// </summary>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// 结束播放时间
        /// 格式：yyyy-MM-dd HH:mm:ss
        /// </summary>
        public DateTime? StopTime { get; set; }

        /// <summary>
        /// 是否要支持返回H265
        /// 0，不返回H265格式（默认值）
        /// 1，返回H265格式
        /// </summary>
        public int SupportH265 { get; set; }

        /// <summary>
        /// 视频回放倍速
        /// 可选值：0.5、1、2、4、8、16
        /// </summary>
        public string PlaybackSpeed { get; set; }

        /// <summary>
        /// IPC 协议设备的通道号, Type=2 时 gbchannel 必传
        /// </summary>
        public string GbChannel { get; set; }

    }
}
