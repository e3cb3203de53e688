// Stand-in for Mono.Android's Android.App, Android.Content.PM and Android.Manifest: activities and their lifecycle, permissions, packages, notifications.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Stubs;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public bool Exported { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        static Application current;
        static Application() { Phone.Resetting += () => current = null; }
        public Application() { current = this; }
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { current = this; }
        public static Context Context => current ?? new Application();
        public virtual void OnCreate() { }
    }

    public class Service : Context
    {
        /// <summary>
        /// Builds a new instance of the first matching type on every call and never calls OnCreate,
        /// whereas Android keeps one running service and drives its lifecycle.
        /// </summary>
        internal static T Of<T>(string action) where T : Service
        {
            var type = Application.Context.GetType().Assembly.GetTypes().FirstOrDefault(t => typeof(T).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
            return type == null ? null : (T)Activator.CreateInstance(type);
        }
    }

    public class Activity : Context
    {
        static readonly List<Activity> stack = new List<Activity>();
        static readonly HashSet<string> granted = new HashSet<string>();
        static Activity() { Phone.Resetting += () => { stack.Clear(); granted.Clear(); }; }

        public Activity() { Window = new Window(this); }

        public static Activity Resumed => stack.LastOrDefault();
        public Intent Intent { get; set; }
        public Window Window { get; }
        public View ContentView { get; private set; }
        public bool IsFinishing => !stack.Contains(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(View view) => ContentView = view;

        /// <summary>
        /// Only drops the activity from the stack; no OnPause, OnStop or OnDestroy runs as on
        /// Android, and the activity below is not resumed.
        /// </summary>
        public virtual void Finish()
        {
            if (stack.Remove(this)) Phone.Print("window", GetType().Name + " finished");
        }

        public void FinishAffinity()
        {
            foreach (var activity in stack.ToList()) activity.Finish();
        }

        public Permission CheckSelfPermission(string permission) => granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>
        /// No dialog is shown: each answer is read from the profile's permissions entry on a later
        /// post.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Phone.Print("permission", "asked " + string.Join(",", permissions));
            Phone.Post(() =>
            {
                var answers = permissions.Select(p => Phone.Get<bool>("permissions['" + p + "']") ? Permission.Granted : Permission.Denied).ToArray();
                for (int i = 0; i < permissions.Length; i++)
                {
                    if (answers[i] == Permission.Granted) granted.Add(permissions[i]);
                    Phone.Print("permission", permissions[i] + (answers[i] == Permission.Granted ? " granted" : " refused"));
                }
                OnRequestPermissionsResult(requestCode, permissions, answers);
            });
        }

        public void StartActivityForResult(Intent intent, int requestCode) => OtherApps.Answer(this, intent, requestCode);

        internal void SendResult(int requestCode, Result resultCode, Intent data) => Phone.Post(() => OnActivityResult(requestCode, resultCode, data));

        public static void Start(Intent intent)
        {
            var running = stack.FirstOrDefault(a => a.GetType() == intent.Component);
            if (running != null && intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTask)
            {
                foreach (var above in stack.Skip(stack.IndexOf(running) + 1).ToList()) above.Finish();
                stack.Remove(running);
                stack.Add(running);
                // Only OnNewIntent runs for a reused activity, where Android follows it with
                // OnResume.
                running.OnNewIntent(intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            stack.Add(activity);
            Phone.Print("window", activity.GetType().Name + " started");
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
        }
    }

    static class OtherApps
    {
        internal static void Answer(Activity activity, Intent intent, int requestCode)
        {
            Phone.Print("intent", intent.ToString());
            var target = intent.Action == Intent.ActionChooser ? (Intent)intent.Extras.Get(Intent.ExtraIntent) : intent;
            bool camera = target.Action == Android.Provider.MediaStore.ActionImageCapture, gallery = target.Action == Intent.ActionGetContent;
            if (!camera && !gallery) return;
            var image = camera ? Phone.ProfileFile("camera") : target.Type?.StartsWith("image/") == true ? Phone.ProfileFile("gallery") : null;
            Phone.Post(() =>
            {
                if (image == null)
                {
                    activity.SendResult(requestCode, Result.Canceled, null);
                }
                else if (camera)
                {
                    File.Copy(image, ContentResolver.PathOf((Android.Net.Uri)target.Extras.Get(Android.Provider.MediaStore.ExtraOutput)), true);
                    activity.SendResult(requestCode, Result.Ok, null);
                }
                else
                {
                    activity.SendResult(requestCode, Result.Ok, new Intent().SetData(ContentResolver.Publish("content://media/external/images/media/picked", image)));
                }
            });
        }
    }

    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            Phone.Print("notification", "channel " + channel.Id + " \"" + channel.Name + "\"");
        }
    }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x4000000 }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent { get; private set; }
        /// <summary>
        /// The request code and flags are ignored, so each call gives a new object and none are
        /// matched or updated the way Android treats equal intents.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text, Channel;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum LaunchMode { SingleTask = 2 }

    public enum ScreenOrientation { Portrait = 1 }

    [Flags]
    public enum PackageInfoFlags { Signatures = 0x40 }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string SourceDir { get; internal set; }
        public string LoadLabel(PackageManager pm) => (string)Context.Manifest.Element("application")?.Attribute(Context.AndroidNs + "label");
    }

    public class Signature : Java.Lang.Object
    {
        readonly byte[] bytes;
        public Signature(byte[] bytes) { this.bytes = bytes; }
        public byte[] ToByteArray() => bytes;
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
        public IList<Signature> Signatures { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        public string GetInstallerPackageName(string packageName)
        {
            var installer = Phone.Profile["packages"]?[packageName];
            if (installer == null) throw new ArgumentException("Unknown package: " + packageName);
            return (string)installer;
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Any package other than the app's own throws NameNotFoundException, where Android
            // answers for every installed package.
            if (packageName != Android.App.Application.Context.PackageName) throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = (string)Context.Manifest.Attribute(Context.AndroidNs + "versionName"),
                LongVersionCode = (long)Context.Manifest.Attribute(Context.AndroidNs + "versionCode"),
                Signatures = (flags & PackageInfoFlags.Signatures) != 0 ? new List<Signature> { new Signature(Convert.FromBase64String(Phone.Get("signature", ""))) } : null
            };
        }
    }
}
