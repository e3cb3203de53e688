// Stand-in for Firebase Instance ID and Messaging: a token made once per install and kept in the phone's storage, topics, messages handed to the app's service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Stubs;

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token
        {
            get
            {
                var path = Phone.Storage("data", "data", Application.Context.PackageName, "shared_prefs", "firebase_token");
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=') + ":APA91b" + Guid.NewGuid().ToString("N"));
                    Phone.Post(() => Service.Of<FirebaseInstanceIdService>("com.google.firebase.INSTANCE_ID_EVENT")?.OnTokenRefresh());
                }
                return File.ReadAllText(path);
            }
        }
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>
        /// The topic is only logged and no subscription is kept, unlike Firebase, which registers
        /// it with its servers.
        /// </summary>
        public void SubscribeToTopic(string topic)
        {
            _ = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            Phone.Print("log", "D/FirebaseMessaging: Subscribed to topic " + topic);
        }
    }

    public class FirebaseMessagingService : Service
    {
        public static void Deliver(Intent intent) => Of<FirebaseMessagingService>("com.google.firebase.MESSAGING_EVENT").HandleIntent(intent);

        public virtual void HandleIntent(Intent intent) => OnMessageReceived(new RemoteMessage(intent.Extras));

        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Bundle bundle;
        public RemoteMessage(Bundle bundle) { this.bundle = bundle; }

        public string From => bundle.GetString("from");
        public IDictionary<string, string> Data => bundle.KeySet().Where(k => !k.StartsWith("gcm.") && !k.StartsWith("google.") && k != "from").ToDictionary(k => k, k => bundle.GetString(k));
        public Notification GetNotification() => bundle.GetString("gcm.notification.title") == null && bundle.GetString("gcm.notification.body") == null ? null
            : new Notification { Title = bundle.GetString("gcm.notification.title"), Body = bundle.GetString("gcm.notification.body") };

        public class Notification
        {
            public string Title { get; internal set; }
            public string Body { get; internal set; }
        }
    }
}
