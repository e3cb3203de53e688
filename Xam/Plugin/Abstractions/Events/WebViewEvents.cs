/*
 * Event kinds and the argument objects that FormsWebView raises for its web view: InvokeEvent
 * picks a .NET event by WebViewEventType and casts the argument to the matching delegate class.
 * Each argument carries the sending FormsWebView plus its data, and all handlers of one raise
 * share the same argument object.
 */
using Xam.Plugin.Abstractions.Events;

namespace Xam.Plugin.Abstractions.Events
{
    public enum WebViewEventType
    {
        JavaScriptCall,
        JavaScriptEvent,
        InterceptUrlLoad,
        /// <summary>
        /// This kind is raised with a NavigationCompletedDelegate, so an IsSuccess value travels
        /// with a navigation that has only started.
        /// </summary>
        NavigationStarted,
        Loaded
    }

    public class WebViewDelegate
    {
        public WebViewDelegate(FormsWebView element)
        {
            Sender = element;
        }

        public FormsWebView Sender { get; }
    }
}

namespace Xam.Plugin.Abstractions.Events.Outbound
{
    public delegate void WebViewEventHandler<T>(T eventObject) where T : WebViewDelegate;
}

namespace Xam.Plugin.Abstractions.Events.Inbound
{
    public class JavaScriptCallDelegate : WebViewDelegate
    {
        public JavaScriptCallDelegate(FormsWebView element, string data) : base(element)
        {
            Data = data;
        }

        public string Data { get; }
    }

    public class JavaScriptEventDelegate : WebViewDelegate
    {
        public JavaScriptEventDelegate(FormsWebView element, string data) : base(element)
        {
            Data = data;
        }

        public string Data { get; }
    }

    public class NavigationRequestedDelegate : WebViewDelegate
    {
        public NavigationRequestedDelegate(FormsWebView element, string uri) : base(element)
        {
            Uri = uri;
        }

        public string Uri { get; }

        /// <summary>
        /// The only settable member: a handler sets it, and since InvokeEvent returns the same
        /// object, the caller reads it after all handlers have run.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class NavigationCompletedDelegate : WebViewDelegate
    {
        public NavigationCompletedDelegate(FormsWebView element, string uri, bool isSuccess) : base(element)
        {
            Uri = uri;
            IsSuccess = isSuccess;
        }

        public string Uri { get; }

        public bool IsSuccess { get; }
    }

    public class ContentLoadedDelegate : WebViewDelegate
    {
        public ContentLoadedDelegate(FormsWebView element, string uri) : base(element)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }
}
