// Stand-in for Mono.Android's Android.Content and Android.App basics: contexts over the phone's storage and the app's files.
using System.IO;
using System.Xml.Linq;
using Stubs;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        static XElement manifest;
        internal static XElement Manifest => manifest ??= File.Exists(Path.Combine(Phone.AppDir, "Properties", "AndroidManifest.xml"))
            ? XElement.Load(Path.Combine(Phone.AppDir, "Properties", "AndroidManifest.xml")) : new XElement("manifest", new XAttribute("package", "app"));

        public virtual string PackageName => (string)Manifest.Attribute("package");
        public Res.AssetManager Assets => new Res.AssetManager();
        public Java.IO.File FilesDir => AppDir("files");
        public Java.IO.File CacheDir => AppDir("cache");

        Java.IO.File AppDir(string name) => new Java.IO.File(Directory.CreateDirectory(Phone.Storage("data", "data", PackageName, name)).FullName);
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Phone.AppDir, "Assets", fileName));
    }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        static Application current;
        static Application() { Phone.Resetting += () => current = null; }
        public Application() { current = this; }
        public static Android.Content.Context Context => current ?? new Application();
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
        public bool Mkdir() => !Exists() && Directory.Exists(Path.GetDirectoryName(AbsolutePath)) && Directory.CreateDirectory(AbsolutePath).Exists;
        public override string ToString() => AbsolutePath;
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
        public JSONArray GetJSONArray(string name) => new JSONArray((JArray)json[name] ?? throw new JSONException("No value for " + name));
    }

    public class JSONArray : Java.Lang.Object
    {
        readonly JArray json;
        internal JSONArray(JArray json) { this.json = json; }
        public int Length() => json.Count;
        public JSONObject GetJSONObject(int index) => new JSONObject((JObject)json[index]);
    }

    public class JSONException : System.Exception
    {
        public JSONException(string message) : base(message) { }
    }
}
