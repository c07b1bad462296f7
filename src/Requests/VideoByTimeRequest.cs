namespace VelraTro.OpenYS.Requests
{
    /// <summary>
    /// 根据时间获取存储文件信息
    /// </summary>
    public class VideoByTimeRequest : DeviceRequest
    {
        public VideoByTimeRequest(string deviceSerial, int channelNo, long startTime, long endTime, int recType = 0) : base(deviceSerial, channelNo)
        {
            StartTime = startTime;
            EndTime = endTime;
            RecType = recType;
        }

        /// <summary>
        /// 起始时间, Unix milliseconds
        /// </summary>
        public long StartTime { get; }

        /// <summary>
        /// 结束时间, Unix milliseconds
        /// </summary>
        public long EndTime { get; }

        /// <summary>
        /// 回放源
        /// </summary>
        public int RecType { get; }
    }
}
