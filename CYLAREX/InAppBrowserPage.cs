/*
 * A titled page that shows one URL in a plain Xamarin.Forms web view.
 */
using Xamarin.Forms;

namespace CYLAREX
{
    public class InAppBrowserPage : ContentPage
    {
        public InAppBrowserPage(string url, string title)
        {
            Title = title;
            Content = new WebView { Source = url };
        }
    }
}
