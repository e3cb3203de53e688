// Stand-in for Plugin.Connectivity: whether the phone is connected comes from the device profile's "connected".
namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation
    {
        public bool IsConnected => Stubs.Phone.Get("connected", false);
    }
}
