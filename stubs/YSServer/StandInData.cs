// Stand-in: the shapes of data.json, read by the stand-in server in Program.cs.
namespace VelraTro.OpenYS.YSServer
{
    public record StandInData(YSApp[] Apps);

    public record YSApp(string AppKey, string AppSecret, Device[] Devices);

    public record Device(string DeviceSerial, string DeviceName, Channel[] Channels);

    public record Channel(int ChannelNo, string ChannelName, int Status, Recording[] Recordings);

    public record Recording(int RecType, long StartTime, long EndTime);
}
