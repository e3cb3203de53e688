// Stand-in for Mono.Android's views, widgets, Util, animation, media, Java.Security and Java.Util: what the app puts on screen and its helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Android.Content;
using Stubs;

namespace Android.Views
{
    public enum SoftInput { AdjustResize = 0x10 }

    public enum StatusBarVisibility { Visible = 0 }

    [Flags]
    public enum WindowManagerFlags { Secure = 0x2000 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; } = -1;
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public event EventHandler Click;
        internal readonly List<View> Children = new List<View>();

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public View Find(Func<View, bool> match) => match(this) ? this : Children.Select(c => c.Find(match)).FirstOrDefault(v => v != null);

        public T FindViewById<T>(int id) where T : View => (T)Find(v => v.Id == id);
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
        public void AddView(View child) => Children.Add(child);
        public void RemoveView(View child) => Children.Remove(child);
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public float ScreenBrightness { get; set; } = -1;
        public WindowManagerFlags Flags { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        readonly Android.App.Activity activity;
        WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();
        internal Window(Android.App.Activity activity) { this.activity = activity; DecorView = new View(activity); }

        public View DecorView { get; }

        public WindowManagerLayoutParams Attributes
        {
            // Returns a fresh copy, so edits to it show only after assigning it back; Android's
            // getAttributes hands out the window's own live object.
            get => new WindowManagerLayoutParams { ScreenBrightness = attributes.ScreenBrightness, Flags = attributes.Flags };
            set
            {
                attributes = value;
                Print("brightness " + value.ScreenBrightness + ", flags " + value.Flags);
            }
        }

        void Print(string detail) => Phone.Print("window", activity.GetType().Name + " " + detail);
        /// <summary>
        /// Empty body: the mode is neither stored nor applied, unlike Android.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode) { }
        public void SetStatusBarColor(Android.Graphics.Color color) => Print("status bar #" + color.ToArgb().ToString("x8"));
        public void AddFlags(WindowManagerFlags flags) => SetFlags(Attributes.Flags | flags);
        public void ClearFlags(WindowManagerFlags flags) => SetFlags(Attributes.Flags & ~flags);

        void SetFlags(WindowManagerFlags flags)
        {
            var changed = Attributes;
            changed.Flags = flags;
            Attributes = changed;
        }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay => new Display();
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = Phone.Get("display.width", 1080);
            outMetrics.HeightPixels = Phone.Get("display.height", 2400);
            outMetrics.Density = Phone.Get("display.density", 2.625f);
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        static Type Resource(string kind) => Android.App.Application.Context.GetType().Assembly.GetTypes().First(t => t.Name == "Resource").GetNestedType(kind);

        /// <summary>
        /// The inflated view is returned even when root is given; Android's inflate with a non-null
        /// root attaches the view and returns the root instead.
        /// </summary>
        public View Inflate(int resource, ViewGroup root)
        {
            var name = Resource("Layout").GetFields().First(f => (int)f.GetValue(null) == resource).Name;
            var view = Build(XElement.Load(Path.Combine(Phone.AppDir, "Resources", "layout", name + ".xml")));
            root?.AddView(view);
            return view;
        }

        View Build(XElement element)
        {
            var type = typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName) ?? typeof(View).Assembly.GetType("Android.Views." + element.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(Context.AndroidNs + "id");
            if (id != null) view.Id = (int)Resource("Id").GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
            foreach (var child in element.Elements()) ((ViewGroup)view).AddView(Build(child));
            return view;
        }
    }
}

namespace Android.Views.Accessibility
{
    public class AccessibilityEvent : Java.Lang.Object { }
}

namespace Android.Views.Animations
{
    public class LinearInterpolator : Java.Lang.Object, Android.Animation.ITimeInterpolator { }
}

namespace Android.Animation
{
    public interface ITimeInterpolator : Android.Runtime.IJavaObject { }

    public enum ValueAnimatorRepeatMode { Restart = 1 }

    public class ValueAnimator : Java.Lang.Object
    {
        public const int Infinite = -1;
        public int RepeatCount { get; set; }
        public ValueAnimatorRepeatMode RepeatMode { get; set; }
        public long Duration { get; private set; }
        public ITimeInterpolator Interpolator { get; private set; }
        public bool IsStarted { get; private set; }
        public ValueAnimator SetDuration(long duration) { Duration = duration; return this; }
        public void SetInterpolator(ITimeInterpolator value) => Interpolator = value;
        /// <summary>
        /// Only sets the flag: no frames run and no listeners fire, unlike Android's animator.
        /// </summary>
        public void Start() => IsStarted = true;
        public void Cancel() => IsStarted = false;
    }

    public class ObjectAnimator : ValueAnimator
    {
        public Android.Views.View Target { get; private set; }
        public string PropertyName { get; private set; }
        public float[] Values { get; private set; }
        /// <summary>
        /// The target is cast to View, so a non-View target throws InvalidCastException where
        /// Android's ofFloat accepts any object.
        /// </summary>
        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) => new ObjectAnimator { Target = (Android.Views.View)target, PropertyName = propertyName, Values = values };
    }
}

namespace Android.Widget
{
    public class FrameLayout : Android.Views.ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context) { }
    }

    public enum ToastLength { Short }

    public class Toast : Java.Lang.Object
    {
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Phone.Print("toast", text);
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            if (msg == null) throw new NullReferenceException("println needs a message");
            Phone.Print("log", "D/" + tag + ": " + msg);
            return 0;
        }

        public static int Debug(string tag, string format, params object[] args) => Debug(tag, string.Format(format, args));
    }

    [Flags]
    public enum Base64Flags { Default = 0, NoWrap = 2 }

    public static class Base64
    {
        /// <summary>
        /// Default only appends a final newline and does not break the output every 76 characters
        /// as Android's Base64 does.
        /// </summary>
        public static string EncodeToString(byte[] input, Base64Flags flags) => Convert.ToBase64String(input) + ((flags & Base64Flags.NoWrap) == 0 ? "\n" : "");
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }

    public static class MediaScannerConnection
    {
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, Java.Lang.Object callback)
        {
            // The MIME types and callback are ignored, so no completion callback fires as it does
            // on Android.
            foreach (var path in paths.Where(File.Exists)) ContentResolver.Publish("content://media/external/images/media/" + Path.GetFileName(path), path);
        }
    }
}

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject { }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}

namespace Java.Security
{
    public class MessageDigest : Java.Lang.Object
    {
        readonly IncrementalHash hash;
        MessageDigest(HashAlgorithmName name) { hash = IncrementalHash.CreateHash(name); }
        /// <summary>
        /// Only SHA-1 is accepted and other names throw ArgumentException, whereas Java's
        /// MessageDigest also offers algorithms such as SHA-256 and MD5 and signals
        /// NoSuchAlgorithmException.
        /// </summary>
        public static MessageDigest GetInstance(string algorithm) => new MessageDigest(algorithm.Replace("-", "").ToUpperInvariant() switch
        {
            "SHA" or "SHA1" => HashAlgorithmName.SHA1,
            _ => throw new ArgumentException(algorithm + " MessageDigest not available")
        });
        public void Update(byte[] input) => hash.AppendData(input);
        public byte[] Digest() => hash.GetHashAndReset();
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        internal readonly DateTime Value = DateTime.Now;
    }
}

namespace Android.Icu.Text
{
    public class SimpleDateFormat : Java.Lang.Object
    {
        readonly string pattern;
        public SimpleDateFormat(string pattern) { this.pattern = pattern; }
        /// <summary>
        /// The pattern is used as a .NET format string, not an ICU pattern, so letters whose
        /// meaning differs between the two give other output.
        /// </summary>
        public string Format(Java.Util.Date date) => date.Value.ToString(pattern);
    }
}
