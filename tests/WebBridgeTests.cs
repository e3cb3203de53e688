using System.Collections.Generic;
using System.Linq;
using Android.Net.Http;
using Stubs;
using Xam.Plugin.Abstractions;
using Xam.Plugin.Abstractions.DTO;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using NativeWebView = Android.Webkit.WebView;

namespace CYLAREX.Tests
{
    public class WebBridgeTests
    {
        static FormsWebView Element;
        readonly List<string> lines = new List<string>();
        readonly NativeWebView page;

        class PageActivity : FormsAppCompatActivity
        {
            protected override void OnCreate(Android.OS.Bundle bundle)
            {
                Forms.Init(this, bundle);
                LoadApplication(new Xamarin.Forms.Application { MainPage = new ContentPage { Content = Element } });
            }
        }

        public WebBridgeTests()
        {
            Phone.Reset();
            Phone.Output = lines.Add;
            _ = typeof(Xam.Plugin.Droid.FormsWebViewRenderer).Assembly;
            Element = new FormsWebView { Source = "file:///android_asset/index.html" };
            Element.RegisterLocalCallback("scanned", data => lines.Add("callback: " + data));
            Android.App.Activity.Start(new Android.Content.Intent(Android.App.Application.Context, typeof(PageActivity)));
            Phone.RunPending();
            page = (NativeWebView)Android.App.Activity.Resumed.ContentView.Find(v => v is NativeWebView);
        }

        [Fact]
        public void PageLoadInjectsScriptsBridgeAndCallbacks()
        {
            Assert.Contains("js: " + WebViewControlDelegate.InjectedFunction, lines);
            Assert.Contains("js: " + WebViewControlDelegate.GenerateFunctionScript("scanned"), lines);
            page.Invoke("bridge", "invokeAction", "{\"action\":\"scanned\",\"data\":\"QR\"}");
            Assert.Equal("callback: QR", lines.Last());
        }

        [Fact]
        public void PromptsReachTheElementAndAnswersReachThePage()
        {
            string call = null, evt = null;
            Element.OnJavascriptCall += e => call = e.Data;
            Element.OnJavascriptEvent += e => evt = e.Data;
            Assert.Equal("", page.Prompt("NativeBridgeCall", "{\"Name\":\"getSchemeUrl\",\"CallId\":\"7\",\"Payload\":[]}"));
            Assert.Contains("\"CallId\":\"7\"", call);
            Assert.Equal("", page.Prompt("NativeBridgeEvent", "{\"Name\":\"nativeBridgeReady\"}"));
            Assert.Equal("{\"Name\":\"nativeBridgeReady\"}", evt);
            Assert.Null(page.Prompt("Your name?", "x"));
            Assert.Equal("alert: prompt Your name? [x]", lines.Last());

            Element.SendResponse("7", new JavaScriptCallResponse("success", "ok"));
            Element.SendEvent(new JavaScriptEventContext("deviceReady"));
            Phone.RunPending();
            Assert.Equal("js: NativeBridge.onResponse(\"7\",{\"Status\":\"success\",\"Result\":\"ok\"})", lines[^2]);
            Assert.Equal("js: NativeBridge.onEvent({\"Name\":\"deviceReady\",\"Result\":null})", lines[^1]);
        }

        [Fact]
        public void LinksAreInterceptedAndCertificateErrorsReported()
        {
            var started = new List<string>();
            Element.OnNavigationStarted += e => started.Add(e.Uri);
            Element.OnNavigationRequested += e => e.Cancel = e.Uri.Contains("blocked");
            page.FollowLink("https://example.test/blocked");
            Phone.RunPending();
            Assert.Empty(started);
            page.FollowLink("https://example.test/next");
            Phone.RunPending();
            Assert.Equal(new[] { "https://example.test/next" }, started);
            Assert.Equal("https://example.test/next", Element.Source);

            page.ReportSslError(SslErrorType.Expired);
            Phone.RunPending();
            Assert.Contains("window: certificate error, load cancelled", lines);
            Assert.Equal("js: NativeBridge.onEvent({\"Name\":\"SSLError\",\"Result\":\"EXPIRED\"})", lines.Last());
        }
    }
}
