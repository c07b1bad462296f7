/*
 * One recorded file entry from the recordings-by-time query, filled from the data array by
 * camelCase name matching. Time fields are kept as the long values received, with no unit
 * conversion here.
 */
namespace VelraTro.OpenYS.Responses
{
    public class VideoByTimeResponse
    {
        public int RecType { get; set; }
        public long StartTime { get; set; }
        public long EndTime { get; set; }
        public string DeviceSerial { get; set; }
        public int ChannelNo { get; set; }
        public string LocalType { get; set; }
        public long Id { get; set; }
        public string FileId { get; set; }
        public string OwnerId { get; set; }
        public int FileType { get; set; }
        public string FileName { get; set; }
        public string FileIndex { get; set; }
        public long FileSize { get; set; }
        public int Locked { get; set; }
        public long CreateTime { get; set; }
        public int Crypt { get; set; }
        public string KeyChecksum { get; set; }
        public long VideoLong { get; set; }
        public string CoverPic { get; set; }
    }
}
