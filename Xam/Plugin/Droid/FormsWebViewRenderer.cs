/*
 * The Android renderer for FormsWebView. OnElementChanged builds the native web view once and
 * wires its clients and the JS interface. It then moves the injection subscription from the old
 * element to the new one and loads the new element's Source. Scripts that the element asks for run
 * through InjectJS, and OnScriptNotify hands a page message to the element's HandleScriptReceived.
 */
using Android.Content;
using Xam.Plugin.Abstractions;
using Xam.Plugin.Droid;
using Xam.Plugin.Droid.Extras;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(FormsWebView), typeof(FormsWebViewRenderer))]
namespace Xam.Plugin.Droid
{
    /// <summary>
    /// Shows a FormsWebView as an Android web view: the page's prompts reach the element through the
    /// chrome client, its callbacks through the "bridge" interface, and the element's scripts run here.
    /// </summary>
    public class FormsWebViewRenderer : ViewRenderer<FormsWebView, WebView>
    {
        public FormsWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FormsWebView> e)
        {
            base.OnElementChanged(e);

            if (Control == null && e.NewElement != null)
            {
                var webView = new WebView(Context);
                webView.Settings.JavaScriptEnabled = true;
                webView.SetWebViewClient(new FormsWebViewClient(e.NewElement, this));
                webView.SetWebChromeClient(new FormsWebViewChromeClient(e.NewElement, this));
                webView.AddJavascriptInterface(new FormsWebViewJSBridge(this), "bridge");
                SetNativeControl(webView);
            }

            // Unsubscribing the old element keeps its later scripts out of a view that now shows
            // another element.
            if (e.OldElement != null)
            {
                e.OldElement.OnJavascriptInjectionRequest -= InjectJS;
            }

            if (e.NewElement != null)
            {
                e.NewElement.OnJavascriptInjectionRequest += InjectJS;
                Control.LoadUrl(e.NewElement.Source);
            }
        }

        public void InjectJS(string script)
        {
            // EvaluateJavascript must run on the UI thread, so the script is queued there and its
            // result is not collected.
            Device.BeginInvokeOnMainThread(() => Control.EvaluateJavascript(script, null));
        }

        public void OnScriptNotify(string data)
        {
            Element.HandleScriptReceived(data);
        }
    }
}
