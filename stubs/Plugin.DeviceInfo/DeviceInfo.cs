// Stand-in for Plugin.DeviceInfo: the phone's platform, version and model from its Build values.
namespace Plugin.DeviceInfo
{
    public enum Platform { Unknown, Android }

    public enum Idiom { Unknown, Phone }

    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        public Platform Platform => Platform.Android;
        public string Version => Android.OS.Build.VERSION.Release;
        public string Model => Android.OS.Build.Model;
        public Idiom Idiom => Idiom.Phone;
    }
}
