// Stand-in for Plugin.DeviceInfo: the phone's platform, version and model from its Build values.
namespace Plugin.DeviceInfo
{
    public enum Platform { Android = 1 }

    public enum Idiom { Phone = 1 }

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
