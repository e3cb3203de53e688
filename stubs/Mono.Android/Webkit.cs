// Stand-in for Mono.Android's Android.Webkit and Android.Net.Http: a web view whose page side the host plays (prompts, interfaces, links, certificate errors).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Net.Http;
using Stubs;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public class WebSettings : Java.Lang.Object
    {
        /// <summary>
        /// Stored only; nothing in this stub reads it, so scripts are evaluated whatever its value,
        /// unlike Android's WebView.
        /// </summary>
        public bool JavaScriptEnabled { get; set; }
    }

    public interface IValueCallback : Android.Runtime.IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest : Android.Runtime.IJavaObject
    {
        Android.Net.Uri Url { get; }
    }

    public class WebResourceResponse : Java.Lang.Object { }

    public class JsPromptResult : Java.Lang.Object
    {
        public string Result { get; private set; }
        public void Confirm(string result) => Result = result;
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        public void Cancel() => Phone.Print("window", "certificate error, load cancelled");
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnLoadResource(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error) => handler.Cancel();
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result) => false;
    }

    public class WebView : Android.Views.View
    {
        WebViewClient client = new WebViewClient();
        WebChromeClient chrome = new WebChromeClient();
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;
        public void SetWebChromeClient(WebChromeClient client) => chrome = client;
        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => interfaces[interfaceName] = obj;

        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:"))
            {
                EvaluateJavascript(url.Substring("javascript:".Length), null);
                return;
            }
            Phone.Post(() =>
            {
                Url = url;
                Phone.Print("window", "load " + url);
                client.OnPageStarted(this, url, null);
                // The returned response is ignored and the load goes on, whereas Android serves a
                // non-null WebResourceResponse in place of the network result.
                client.ShouldInterceptRequest(this, new Request(url));
                client.OnLoadResource(this, url);
                client.OnPageFinished(this, url);
            });
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Phone.Print("js", script);
            // The callback always receives null, while Android's WebView delivers the script's
            // result as a JSON string.
            resultCallback?.OnReceiveValue(null);
        }

        public string Prompt(string message, string defaultValue)
        {
            var result = new JsPromptResult();
            if (!chrome.OnJsPrompt(this, Url, message, defaultValue, result)) Phone.Print("alert", "prompt " + message + " [" + defaultValue + "]");
            return result.Result;
        }

        public void Invoke(string interfaceName, string method, params object[] args)
        {
            var target = interfaces[interfaceName];
            target.GetType().GetMethods().First(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null && m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == method).Invoke(target, args);
        }

        public void FollowLink(string url)
        {
            if (!client.ShouldOverrideUrlLoading(this, url)) LoadUrl(url);
        }

        public void ReportSslError(SslErrorType type) => client.OnReceivedSslError(this, new SslErrorHandler(), new SslError(type, Url));

        class Request : Java.Lang.Object, IWebResourceRequest
        {
            public Request(string url) { Url = Android.Net.Uri.Parse(url); }
            public Android.Net.Uri Url { get; }
        }
    }
}

namespace Android.Net.Http
{
    public enum SslErrorType { Notyetvalid, Expired, Idmismatch, Untrusted, DateInvalid, Invalid }

    public class SslError : Java.Lang.Object
    {
        public SslError(SslErrorType error, string url) { PrimaryError = error; Url = url; }
        public SslErrorType PrimaryError { get; }
        public string Url { get; }
    }
}
