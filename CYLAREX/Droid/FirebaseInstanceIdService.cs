/*
 * Android service that reacts when Firebase reports a refreshed instance ID token: it reads the
 * current token and writes it to the debug log, and does nothing else with it.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Util;

using Firebase.Iid;

namespace CYLAREX.Droid
{
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseInstanceIdService : Firebase.Iid.FirebaseInstanceIdService
    {
        private const string TAG = "VALNETIXFirebaseIIDService";
        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
        }
    }
}
