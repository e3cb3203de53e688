// Stand-in for Mono.Android's Android.Content, Android.OS, Android.Net, Android.Provider, Java.IO and Org.Json: intents, contexts over the phone's storage, the app's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Stubs;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string WindowService = "window";

        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly string ManifestFile = Path.Combine(Phone.AppDir, "Properties", "AndroidManifest.xml");
        static XElement manifest;
        static Context() { Phone.Resetting += () => manifest = null; }
        internal static XElement Manifest => manifest ??= File.Exists(ManifestFile) ? XElement.Load(ManifestFile) : new XElement("manifest", new XAttribute("package", "app"));

        public Context() { }
        public Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
            if (Handle == IntPtr.Zero) SetHandle(Android.Runtime.JNIEnv.Add(this), transfer);
        }

        public string PackageName => (string)Manifest.Attribute("package");
        public Android.Content.PM.PackageManager PackageManager => new Android.Content.PM.PackageManager();
        public ContentResolver ContentResolver => new ContentResolver();
        public Res.AssetManager Assets => new Res.AssetManager();
        public Res.Resources Resources => new Res.Resources();
        public Java.IO.File FilesDir => AppDir("files");
        public Java.IO.File CacheDir => AppDir("cache");
        public Android.Content.PM.ApplicationInfo ApplicationInfo => new Android.Content.PM.ApplicationInfo
        {
            SourceDir = Application.Context.GetType().Assembly.Location
        };

        Java.IO.File AppDir(string name) => Java.IO.File.Folder("data", "data", PackageName, name);

        /// <summary>
        /// An intent without a component is only logged, never resolved to another app and never
        /// failing with ActivityNotFoundException as on Android; an explicit one starts on a later
        /// post.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent.Component != null) Phone.Post(() => Activity.Start(intent));
            else Phone.Print("intent", intent.ToString());
        }

        /// <summary>
        /// Only logs the intent; no receiver is ever called.
        /// </summary>
        public void SendBroadcast(Intent intent) => Phone.Print("intent", "broadcast " + intent);

        public Java.Lang.Object GetSystemService(string name) => name == NotificationService ? new NotificationManager() : name == WindowService ? new Android.Views.WindowManager() : null;
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, ClearTop = 0x4000000, NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) : this(action) { Data = uri; }
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public string Package { get; private set; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        /// <summary>
        /// Never null here, unlike Android, where Extras is null until an extra is put.
        /// </summary>
        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { Extras.Put(name, value); return this; }
        public string GetStringExtra(string name) => Extras.GetString(name);

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public override string ToString() => string.Join(" ", new[]
        {
            Action, Data?.ToString(), Type, Package, Component?.Name, Extras.KeySet().Count == 0 ? null : Extras.ToString()
        }.Where(s => s != null));
    }

    public class ContentProvider : Java.Lang.Object { }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        void Apply();
    }

    public class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public void Put(string key, string value) => Values[key] = value;
    }

    public class ContentResolver : Java.Lang.Object
    {
        static readonly Dictionary<string, string> content = new Dictionary<string, string>();
        static ContentResolver() { Phone.Resetting += content.Clear; }

        internal static Android.Net.Uri Publish(string uri, string path)
        {
            content[uri] = path;
            return Android.Net.Uri.Parse(uri);
        }

        internal static string PathOf(Android.Net.Uri uri) => uri.Scheme == "file" ? uri.Path
            : content.TryGetValue(uri.ToString(), out var path) ? path : throw new FileNotFoundException("No content provider: " + uri);

        public Stream OpenInputStream(Android.Net.Uri uri) => new MemoryStream(File.ReadAllBytes(PathOf(uri)));

        public Stream OpenOutputStream(Android.Net.Uri uri) => File.Create(PathOf(uri));

        public string GetType(Android.Net.Uri uri)
        {
            var extension = Path.GetExtension(PathOf(uri)).ToLowerInvariant();
            return extension == ".png" ? "image/png" : extension == ".jpg" || extension == ".jpeg" ? "image/jpeg" : "application/octet-stream";
        }

        public Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            var path = Phone.Storage("sdcard", values.Values[Android.Provider.MediaStore.Images.Media.InterfaceConsts.RelativePath], values.Values[Android.Provider.MediaStore.Images.Media.InterfaceConsts.DisplayName]);
            return Publish(uri + "/" + (content.Count + 1), path);
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Phone.AppDir, "Assets", fileName));
    }

    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics
        {
            get
            {
                var metrics = new Android.Util.DisplayMetrics();
                new Android.Views.Display().GetMetrics(metrics);
                return metrics;
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string uri;
        Uri(string uri) { this.uri = uri; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        /// <summary>
        /// A string with no colon gives an empty scheme here, where Android returns null.
        /// </summary>
        public string Scheme => uri.Substring(0, Math.Max(0, uri.IndexOf(':')));
        /// <summary>
        /// System.Uri.AbsolutePath keeps percent escapes, so a path with a space reads as %20 here,
        /// while Android's getPath decodes it.
        /// </summary>
        public string Path => new System.Uri(uri).AbsolutePath;
        public override string ToString() => uri;
    }
}

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject { }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal void Put(string key, object value) => values[key] = value;
        internal object Get(string key) => values.TryGetValue(key, out var value) ? value : null;
        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;
        public ICollection<string> KeySet() => values.Keys;
        public override string ToString() => "{" + string.Join(", ", values.Select(p => p.Key + "=" + p.Value)) + "}";
    }

    public enum BuildVersionCodes { Lollipop = 21, O = 26, Q = 29, Tiramisu = 33 }

    public static class Build
    {
        static string Value(string name) => Phone.Get("build." + name, "unknown");
        public static string Model => Value("Model");
        public static string Brand => Value("Brand");
        public static string Device => Value("Device");
        public static string Hardware => Value("Hardware");
        public static string Manufacturer => Value("Manufacturer");
        public static string Product => Value("Product");
        public static string Fingerprint => Value("Fingerprint");
        public static string Tags => Value("Tags");
        public static string Serial => Value("Serial");

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.Get("sdk", 33);
            public static string Release => Value("Release");
        }
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public static readonly string DirectoryPictures = "Pictures";
        /// <summary>
        /// Always mounted, unlike Android, where the state can also be unmounted or removed.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Java.IO.File.Folder("sdcard", type);
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts
                {
                    public const string DisplayName = "_display_name";
                    public const string MimeType = "mime_type";
                    public const string RelativePath = "relative_path";
                }
            }
        }
    }

    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(Android.Content.ContentResolver resolver, string name) => Phone.Get<string>("settings." + name);
            public static int GetInt(Android.Content.ContentResolver resolver, string name, int def) => Phone.Get("settings." + name, def);
        }

        public static class Global
        {
            public const string AdbEnabled = "adb_enabled";
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";
        public File(string path) { AbsolutePath = path; }
        public File(File parent, string child) : this(Path.Combine(parent.AbsolutePath, child)) { }
        public string AbsolutePath { get; }
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
        public bool Mkdir() => !Exists() && Directory.Exists(Path.GetDirectoryName(AbsolutePath.TrimEnd('/'))) && Directory.CreateDirectory(AbsolutePath).Exists;
        public override string ToString() => AbsolutePath;
        internal static File Folder(params string[] parts) => new File(Directory.CreateDirectory(Phone.Storage(parts)).FullName);
    }
}

namespace Org.Json
{
    using Newtonsoft.Json.Linq;

    public class JSONObject : Java.Lang.Object
    {
        readonly JObject json;
        public JSONObject(string json) { this.json = JObject.Parse(json); }
        internal JSONObject(JObject json) { this.json = json; }
        public string GetString(string name) => (string)json[name] ?? throw new JSONException("No value for " + name);
        /// <summary>
        /// A value that is not an array throws InvalidCastException here, not the JSONException
        /// Android raises.
        /// </summary>
        public JSONArray GetJSONArray(string name) => new JSONArray((JArray)json[name] ?? throw new JSONException("No value for " + name));
    }

    public class JSONArray : Java.Lang.Object
    {
        readonly JArray json;
        internal JSONArray(JArray json) { this.json = json; }
        public int Length() => json.Count;
        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException and a non-object value
        /// InvalidCastException, where Android throws JSONException for both.
        /// </summary>
        public JSONObject GetJSONObject(int index) => new JSONObject((JObject)json[index]);
    }

    public class JSONException : Exception
    {
        public JSONException(string message) : base(message) { }
    }
}
