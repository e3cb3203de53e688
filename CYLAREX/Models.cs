/*
 * Plain data objects passed between the app and the page; HealthInfo is filled by
 * HealthHelper_Android, and ScanResults wraps a ZXing decode result.
 */
namespace CYLAREX
{
    public class DeviceInfo
    {
        public string Platform { get; set; }
        public string Version { get; set; }
        public string Model { get; set; }
        public string Idiom { get; set; }
    }

    public class FingerprintAuthResult
    {
        public bool Authenticated { get; set; }
        public string Status { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class HealthInfo
    {
        public int Steps { get; set; }
    }

    public class ScanResults
    {
        public ZXing.Result results { get; set; }
    }
}
