using Xam.Plugin.Abstractions;
using Xamarin.Forms;

namespace CYLAREX
{
    /// <summary>
    /// One page holding the web front end; the page asks the app for native work through the bridge,
    /// and the handler pushes other pages onto the navigation stack.
    /// </summary>
    public class App : Application
    {
        /// <summary>The web front end's address; the front end itself is not part of this project.</summary>
        public static string WebAppUrl = "file:///android_asset/index.html";

        public App()
        {
            var webView = new FormsWebView { Source = WebAppUrl };
            new WebViewRequestHandler().Init(webView);
            MainPage = new NavigationPage(new ContentPage { Content = webView });
        }
    }
}
