/*
 * Reaches the app's FormsWebView through its main page and the native WebView through the resumed
 * activity, then drives them with host commands.
 */
using System.Linq;
using Xam.Plugin.Abstractions;
using Xamarin.Forms;
using Xunit;
using NativeWebView = Android.Webkit.WebView;

namespace CYLAREX.Tests
{
    /// <summary>The app's own FormsWebView: links, certificate errors and prompts that are not the bridge's.</summary>
    public class WebBridgeTests : AppTest
    {
        [Fact]
        public void LinksAreInterceptedAndCertificateErrorsReported()
        {
            Start();
            // The casts expect a NavigationPage whose root ContentPage holds the web view
            // directly.
            var element = (FormsWebView)((ContentPage)((NavigationPage)Application.Current.MainPage).RootPage).Content;
            // Cancelling in the handler stops the load, so no window line is recorded for it.
            element.OnNavigationRequested += e => e.Cancel = e.Uri.Contains("blocked");
            Command("load https://example.test/blocked");
            Assert.DoesNotContain("window: load https://example.test/blocked", Lines);
            Command("load https://example.test/next");
            Assert.Contains("window: load https://example.test/next", Lines);
            Assert.Equal("https://example.test/next", element.Source);

            Command("ssl-error Expired");
            // A certificate error first cancels the load, then sends an SSLError event with the
            // error name in capitals.
            Assert.Equal("window: certificate error, load cancelled", Lines[^2]);
            Assert.Equal("js: NativeBridge.onEvent({\"Name\":\"SSLError\",\"Result\":\"EXPIRED\"})", Lines[^1]);
        }

        [Fact]
        public void OtherPromptsAreLeftToThePage()
        {
            Start();
            var page = (NativeWebView)Android.App.Activity.Resumed.ContentView.Find(v => v is NativeWebView);
            // A prompt that is not the bridge's answers null and is recorded with its default
            // value in brackets.
            Assert.Null(page.Prompt("Your name?", "x"));
            Assert.Equal("alert: prompt Your name? [x]", Lines.Last());
        }
    }
}
