// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, the platform services, renderers and FormsAppCompatActivity on the stand-in phone.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(WebViewRenderer))]
namespace Xamarin.Forms
{
    public static class Forms
    {
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class AndroidPlatformServices : IPlatformServices
    {
        /// <summary>
        /// This is fixed at false, so callers never marshal to another thread, whereas
        /// Xamarin.Forms on Android reports true when called off the main looper thread.
        /// </summary>
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        /// <summary>
        /// Queued actions run only when Phone.RunPending drains the queue, not on a looper as in
        /// Xamarin.Forms.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);
        /// <summary>
        /// This throws, whereas Xamarin.Forms supplies an Android ticker that drives animations.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException("No animation ticker on the stand-in phone");
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        public string GetHash(string input) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        /// <summary>
        /// This gives 14 for every named size, whereas Xamarin.Forms maps each NamedSize to a
        /// platform font size.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Forms.Context.StartActivity(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));
        /// <summary>
        /// This throws instead of running the callback on the main thread at each interval, as
        /// Xamarin.Forms does.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException("No timers on the stand-in phone");
        public void QuitApplication() => (Forms.Context as global::Android.App.Activity)?.Finish();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
    }

    public class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(global::Android.Content.Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(global::Android.Content.Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            // Each element change adds a new native WebView and loads only URL sources, whereas
            // Xamarin.Forms creates the control once and also loads HTML sources.
            SetNativeControl(new global::Android.Webkit.WebView(Context));
            if (e.NewElement.Source is UrlWebViewSource source) Control.LoadUrl(source.Url);
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            var root = new global::Android.Widget.FrameLayout(this);
            SetContentView(root);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                if (!IsFinishing) Phone.Print("alert", args.Title + ": " + args.Message + " [" + args.Cancel + "]");
            });
            Show(root, application.MainPage);
            if (application.MainPage is NavigationPage navigation)
            {
                navigation.Pushed += (s, e) =>
                {
                    Phone.Print("page", "pushed " + e.Page.GetType().Name + " \"" + e.Page.Title + "\"");
                    Show(root, e.Page);
                    e.Page.SendAppearing();
                };
                navigation.Popped += (s, e) =>
                {
                    Phone.Print("page", "popped " + e.Page.GetType().Name);
                    e.Page.SendDisappearing();
                };
            }
            application.MainPage.SendAppearing();
        }

        void Show(global::Android.Views.ViewGroup root, Element element)
        {
            if (element is IVisualElementController controller) controller.IsPlatformEnabled = true;
            if (element is VisualElement visual && Registrar.Registered.GetHandlerType(element.GetType()) != null
                && Registrar.Registered.GetHandler<IRegisterable>(element.GetType(), this) is IVisualElementRenderer renderer)
            {
                renderer.SetElement(visual);
                root.AddView((global::Android.Views.View)renderer);
            }
            foreach (var child in ((IElementController)element).LogicalChildren) Show(root, child);
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() != true) base.OnBackPressed();
        }
    }
}
