// Stand-in for Plugin.Fingerprint: the sensor's state and the user's touch come from the device profile's "fingerprint".
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;
using Stubs;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new FingerprintSensor();
        internal static Func<Android.App.Activity> ActivityResolver;

        /// <summary>
        /// The resolver is stored but never called in this stub, while the plugin uses it to find
        /// the activity that hosts its prompt.
        /// </summary>
        public static void SetCurrentActivityResolver(Func<Android.App.Activity> resolver) => ActivityResolver = resolver;
    }

    class FingerprintSensor : IFingerprint
    {
        static FingerprintAvailability Availability => Enum.Parse<FingerprintAvailability>(Phone.Get("fingerprint.availability", "NoSensor"));

        /// <summary>
        /// The argument is ignored here, while in the plugin it lets a device PIN or password count
        /// toward availability.
        /// </summary>
        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(Availability);

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
        {
            var answer = new TaskCompletionSource<FingerprintAuthenticationResult>();
            if (Availability != FingerprintAvailability.Available)
            {
                answer.SetResult(new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.NotAvailable, ErrorMessage = Availability.ToString() });
                return answer.Task;
            }
            Phone.Print("alert", authRequestConfig.Title + ": " + authRequestConfig.Reason + " [" + authRequestConfig.CancelTitle + "]");
            Phone.Post(() => answer.SetResult(new FingerprintAuthenticationResult { Status = Enum.Parse<FingerprintAuthenticationResultStatus>(Phone.Get("fingerprint.touch", "Canceled")) }));
            return answer.Task;
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAvailability { Available, NoImplementation, NoApi, NoPermission, NoSensor, NoFingerprint, Unknown, Denied }

    public enum FingerprintAuthenticationResultStatus { Unknown, Succeeded, FallbackRequested, Failed, Canceled, TooManyAttempts, UnknownError, NotAvailable }

    public interface IFingerprint
    {
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig);
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason) { Title = title; Reason = reason; }
        public string Title { get; }
        public string Reason { get; }
        public bool AllowAlternativeAuthentication { get; set; }
        public string FallbackTitle { get; set; }
        public string CancelTitle { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }
}
