/*
 * A Xamarin.Forms view that ties a web page to the app. Prompts from the page come in as events
 * raised through InvokeEvent, and page messages passed to HandleScriptReceived run actions
 * registered by name. SendEvent and SendResponse turn replies into JSON-argument calls of the
 * page's NativeBridge and hand them through OnJavascriptInjectionRequest to the renderer, which
 * runs them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xam.Plugin.Abstractions.DTO;
using Xam.Plugin.Abstractions.Events;
using Xam.Plugin.Abstractions.Events.Inbound;
using Xam.Plugin.Abstractions.Events.Outbound;
using Xamarin.Forms;

namespace Xam.Plugin.Abstractions
{
    /// <summary>
    /// A web view whose page talks to the app: the page's prompts arrive as events, and answers go back
    /// as one line of JavaScript each, run by the platform's renderer.
    /// </summary>
    public class FormsWebView : View
    {
        /// <summary>
        /// The renderer loads this address when the element is attached, not on later changes.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(FormsWebView));

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public event WebViewEventHandler<JavaScriptCallDelegate> OnJavascriptCall;
        public event WebViewEventHandler<JavaScriptEventDelegate> OnJavascriptEvent;
        public event WebViewEventHandler<NavigationRequestedDelegate> OnNavigationRequested;
        public event WebViewEventHandler<NavigationCompletedDelegate> OnNavigationStarted;
        public event WebViewEventHandler<ContentLoadedDelegate> OnContentLoaded;

        /// <summary>Raised with each script the renderer must run in the page.</summary>
        public event Action<string> OnJavascriptInjectionRequest;

        /// <summary>
        /// Holds one action per name; registering a name again replaces the earlier action.
        /// </summary>
        readonly Dictionary<string, Action<string>> _Callbacks = new Dictionary<string, Action<string>>();

        /// <summary>
        /// The argument must be the delegate class paired with the type, or the cast throws
        /// InvalidCastException; with no handlers nothing runs, and the object comes back
        /// unchanged.
        /// </summary>
        public WebViewDelegate InvokeEvent(WebViewEventType type, WebViewDelegate eventObject)
        {
            switch (type)
            {
                case WebViewEventType.JavaScriptCall:
                    OnJavascriptCall?.Invoke((JavaScriptCallDelegate)eventObject);
                    break;
                case WebViewEventType.JavaScriptEvent:
                    OnJavascriptEvent?.Invoke((JavaScriptEventDelegate)eventObject);
                    break;
                case WebViewEventType.InterceptUrlLoad:
                    OnNavigationRequested?.Invoke((NavigationRequestedDelegate)eventObject);
                    break;
                case WebViewEventType.NavigationStarted:
                    OnNavigationStarted?.Invoke((NavigationCompletedDelegate)eventObject);
                    break;
                case WebViewEventType.Loaded:
                    OnContentLoaded?.Invoke((ContentLoadedDelegate)eventObject);
                    break;
            }
            return eventObject;
        }

        public void SendEvent(JavaScriptEventContext eventContext)
        {
            // For new JavaScriptEventContext("Foo") this runs
            // NativeBridge.onEvent({"Name":"Foo","Result":null}).
            InjectJavascript("NativeBridge.onEvent(" + JsonConvert.SerializeObject(eventContext) + ")");
        }

        public void SendResponse(string callId, JavaScriptCallResponse response)
        {
            // The call id is serialized too, so it arrives as a quoted JS string: id "3" with
            // status "success" and result 5 gives
            // NativeBridge.onResponse("3",{"Status":"success","Result":5}).
            InjectJavascript("NativeBridge.onResponse(" + JsonConvert.SerializeObject(callId) + "," + JsonConvert.SerializeObject(response) + ")");
        }

        public void InjectJavascript(string script)
        {
            // With no renderer subscribed, the script is dropped.
            OnJavascriptInjectionRequest?.Invoke(script);
        }

        public void RegisterLocalCallback(string name, Action<string> callback)
        {
            _Callbacks[name] = callback;
        }

        public IEnumerable<string> GetAllCallbacks()
        {
            return _Callbacks.Keys;
        }

        /// <summary>Runs the callback named by the page's data, {"action": name, "data": payload}.</summary>
        public void HandleScriptReceived(string data)
        {
            var action = JObject.Parse(data);
            // The message must be a JSON object; an action name with no registered callback is
            // ignored.
            if (_Callbacks.TryGetValue((string)action["action"], out var callback))
            {
                callback((string)action["data"]);
            }
        }
    }
}
