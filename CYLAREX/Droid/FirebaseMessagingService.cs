/*
 * Turns incoming Firebase pushes into system notifications that open MainActivity, and keeps a
 * static record of the push that opened the app. OnMessageReceived and HandleIntent both lead into
 * SendNotification. SendNotification copies the message data into intent extras, adds the title
 * and body, and posts the notification on CHANNEL_ID. MainActivity later reads those extras back
 * and passes them to UpdatePendingPushNotification, so the static properties are state shared
 * between the two classes. ClearPendingPushNotification resets all five values to null.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Util;

using Firebase.Iid;

using AndroidX.Core.App;

using Firebase.Messaging;

namespace CYLAREX.Droid
{
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseMessagingService : Firebase.Messaging.FirebaseMessagingService
    {
        // Must match the channel that MainActivity.CreateNotificationChannel creates; on Android 8
        // and later, a notification posted to a channel that does not exist is not shown.
        public static readonly string CHANNEL_ID = "valnetix_channel";
        private const string TAG = "VALNETIXFirebaseMessagingService";

        // The five pending fields are written only inside this class, always as a group, by
        // UpdatePendingPushNotification or ClearPendingPushNotification.
        public static string PendingPushNotificationTitle { get; private set; }
        public static string PendingPushNotificationBody { get; private set; }
        public static string PendingPushNotificationMessage { get; private set; }
        public static string PendingPushNotificationType { get; private set; }
        public static string PendingPushNotificationTxnID { get; private set; }

        // Read from FirebaseInstanceId on every access rather than cached.
        public static string RegistrationID { get { return FirebaseInstanceId.Instance.Token; } }

        // Starts the shared pending state with every field null.
        static FirebaseMessagingService()
        {
            ClearPendingPushNotification();
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);
            Log.Debug(TAG, "From: " + message.From);
            Log.Debug(TAG, "Notification Message Body: " + message.GetNotification().Body);
            foreach (string key in message.Data.Keys)
            {
                string value = message.Data[key];
                Log.Debug(TAG, "Key: {0} Value: {1}", key, value);
            }
            // The title and body come from the notification payload; the data map becomes the
            // intent extras.
            SendNotification(message.GetNotification().Title, message.GetNotification().Body, message.Data);
        }

        // Reads the title and body straight from the raw intent extras under the gcm.notification
        // keys, and posts a notification if either is present. base.HandleIntent is not called, so
        // every extra, including those keys, is forwarded as data.
        public override void HandleIntent(Intent intent)
        {
            Bundle bundle = intent.Extras;
            string title = bundle.GetString("gcm.notification.title");
            string messageBody = bundle.GetString("gcm.notification.body");
            if (title != null || messageBody != null)
            {
                SendNotification(title, messageBody, bundle);
            }
        }

        // Flattens a Bundle into a string map using GetString and forwards it to the dictionary
        // overload; a null bundle yields an empty map.
        private void SendNotification(string title, string messageBody, Bundle extras)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (extras != null)
            {
                foreach (var key in extras.KeySet())
                {
                    data[key] = extras.GetString(key);
                }
            }
            SendNotification(title, messageBody, data);
        }
        
        private void SendNotification(string title, string messageBody, IDictionary<string, string> data)
        {
            // ClearTop with NewTask, together with MainActivity's SingleTask launch mode, sends a
            // tap to the running activity through OnNewIntent instead of stacking a new one.
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.NewTask);
            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }
            // Written after the data loop, so these override any data keys named title or body;
            // MainActivity reads them back as the pending push.
            intent.PutExtra("title", title);
            intent.PutExtra("body", messageBody);
            // Next(9000) gives 0 to 8999, so this is 1000 to 9999. The value is used both as the
            // PendingIntent request code, so each notification keeps its own extras, and as the
            // notification id, so a later push rarely replaces an earlier one.
            var requestCode = new Random().Next(9000) + 1000;

            // Only an empty title is replaced by the app label. A null title stays null, and the
            // title extra put above keeps the original value.
            if(title == "")
            {
                title = this.ApplicationInfo.LoadLabel(PackageManager);
            }

            // Android 12 and later require a PendingIntent to declare its mutability.
            var pendingIntent = PendingIntent.GetActivity(this, requestCode, intent, PendingIntentFlags.Immutable);
            var notificationBuilder = new NotificationCompat.Builder(this, CHANNEL_ID)
            .SetSmallIcon(Resource.Drawable.push_icon)
            .SetContentTitle(title)
            .SetContentText(messageBody)
            .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
            .SetAutoCancel(true)
            .SetContentIntent(pendingIntent);

            // BigTextStyle lets a long body expand past one line when the notification is opened
            // out.
            NotificationCompat.BigTextStyle textStyle = new NotificationCompat.BigTextStyle(notificationBuilder)
            .BigText(messageBody);

            notificationBuilder.SetStyle(textStyle);

            var notificationManager = NotificationManagerCompat.From(this);
            notificationManager.Notify(requestCode, notificationBuilder.Build());

            // check auto start
            if (data.ContainsKey("type") && data["type"] == "Verify")
            {
                // A data entry whose type is Verify also opens MainActivity at once with the same
                // extras, in addition to posting the notification.
                StartActivity(intent);
            }
        }

        // True when either the title or the body is set; message, type or TxnID on their own do
        // not count.
        public static bool HasPendingPushNotification
        {
            get { return (PendingPushNotificationTitle != null || PendingPushNotificationBody != null); }
        }

        // Overwrites all five values together, nulls included, so a call made with no push data
        // leaves nothing pending.
        public static void UpdatePendingPushNotification(string title, string body, string message, string type, string TxnID)
        {
            PendingPushNotificationTitle = title;
            PendingPushNotificationBody = body;
            PendingPushNotificationMessage = message;
            PendingPushNotificationType = type;
            PendingPushNotificationTxnID = TxnID;
        }

        public static void ClearPendingPushNotification()
        {
            PendingPushNotificationTitle = null;
            PendingPushNotificationBody = null;
            PendingPushNotificationMessage = null;
            PendingPushNotificationType = null;
            PendingPushNotificationTxnID = null;
        }
    }
}
