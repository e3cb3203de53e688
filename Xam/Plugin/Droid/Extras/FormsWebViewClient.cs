/*
 * Forwards Android WebView page events to the Forms-side FormsWebView element. A navigation
 * request goes through an InterceptUrlLoad event, whose Cancel flag decides whether the WebView
 * loads the URL. A page start updates the element's Source and raises NavigationStarted. A page
 * finish injects scripts through the renderer before raising Loaded. SSL errors cancel the load
 * and are reported to the page as an SSLError event.
 */
using System;

using Android.Webkit;
using WebView = Android.Webkit.WebView;
using JavaObject = Java.Lang.Object;
using Xam.Plugin.Abstractions;
using Xam.Plugin.Abstractions.Events;
using Xam.Plugin.Abstractions.Events.Inbound;
using Xam.Plugin.Abstractions.Events.Outbound;
using Android.Graphics;
using Android.Net.Http;

namespace Xam.Plugin.Droid.Extras
{
    public class FormsWebViewClient : WebViewClient
    {
        private FormsWebView Element { get; set; }

        private FormsWebViewRenderer Renderer { get; set; }

        public FormsWebViewClient(FormsWebView element, FormsWebViewRenderer renderer)
        {
            this.Element = element;
            this.Renderer = renderer;
        }

        public override void OnLoadResource(WebView view, string url)
        {
            base.OnLoadResource(view, url);
        }

        /// <summary>
        /// Returning true stops the WebView from loading the URL, so any handler that sets Cancel
        /// blocks the navigation.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return ((NavigationRequestedDelegate)Element.InvokeEvent(WebViewEventType.InterceptUrlLoad,
                new NavigationRequestedDelegate(Element, url))).Cancel;
        }

        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
            // The load is cancelled for every SSL error, and the type name is only reported;
            // errors not listed below are sent as UNKNOWN.
            handler.Cancel();
            var errorType = "UNKNOWN";

            switch (error.PrimaryError)
            {
                case SslErrorType.DateInvalid:
                    errorType = "DATE_INVALID";
                    break;
                case SslErrorType.Expired:
                    errorType = "EXPIRED";
                    break;
                case SslErrorType.Idmismatch:
                    errorType = "HOSTNAME_MISMATCH";
                    break;
                case SslErrorType.Invalid:
                    errorType = "INVALID";
                    break;
                case SslErrorType.Notyetvalid:
                    errorType = "NOT_YET_VALID";
                    break;
                case SslErrorType.Untrusted:
                    errorType = "UNTRUSTED";
                    break;
            }

            Element.SendEvent(new Abstractions.DTO.JavaScriptEventContext("SSLError", errorType));
        }

        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            return base.ShouldInterceptRequest(view, request);
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            // Keeps Source in step with redirects and with link navigation inside the page.
            Element.SetValue(FormsWebView.SourceProperty, url);
            Element.InvokeEvent(WebViewEventType.NavigationStarted,
                new NavigationCompletedDelegate(Element, url, true));
            base.OnPageStarted(view, url, favicon);
        }

        
        public override void OnPageFinished(WebView view, string url)
        {
            // Runs each time a page finishes, because a new page starts without the earlier
            // injections. The order is the injected scripts, then InjectedFunction, then one
            // generated function per registered callback; Loaded is raised only after all of them.
            foreach (var c in WebViewControlDelegate.InjectedScripts)
            {
                Renderer.InjectJS(c);
            }
            
            Renderer.InjectJS(WebViewControlDelegate.InjectedFunction);

            foreach (var f in Element.GetAllCallbacks())
            {
                Renderer.InjectJS(WebViewControlDelegate.GenerateFunctionScript(f));
            }

            Element.InvokeEvent(WebViewEventType.Loaded, new ContentLoadedDelegate(Element, url));
            base.OnPageFinished(view, url);
        }
    }
}
