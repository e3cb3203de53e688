// Stand-in for Google Play services Common: whether Play services are there comes from the device profile's "playServices" (a ConnectionResult code).
using Stubs;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// The context is ignored, and a profile without playServices reads as SERVICE_MISSING.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => Phone.Get("playServices", ConnectionResult.ServiceMissing);

        public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing || errorCode == ConnectionResult.ServiceVersionUpdateRequired
            || errorCode == ConnectionResult.ServiceDisabled || errorCode == ConnectionResult.ServiceInvalid;

        public string GetErrorString(int errorCode) => errorCode switch
        {
            ConnectionResult.Success => "SUCCESS",
            ConnectionResult.ServiceMissing => "SERVICE_MISSING",
            ConnectionResult.ServiceVersionUpdateRequired => "SERVICE_VERSION_UPDATE_REQUIRED",
            ConnectionResult.ServiceDisabled => "SERVICE_DISABLED",
            ConnectionResult.ServiceInvalid => "SERVICE_INVALID",
            _ => "UNKNOWN_ERROR_CODE(" + errorCode + ")"
        };
    }
}
