/*
 * Uses JavaScript prompt() calls to carry messages from the page to native code. A prompt whose
 * message is NativeBridgeCall is raised as a JavaScriptCall event, with the prompt's default value
 * as JSON data. A NativeBridgeEvent prompt is raised as a JavaScriptEvent named by that value.
 * Both are confirmed with an empty answer and return true, so no dialog appears and the page's
 * prompt call returns at once; other prompts get the default handling.
 */
using System;

using Android.Webkit;
using WebView = Android.Webkit.WebView;
using JavaObject = Java.Lang.Object;
using Xam.Plugin.Abstractions;
using Xam.Plugin.Abstractions.Events;
using Xam.Plugin.Abstractions.Events.Inbound;
using Xam.Plugin.Abstractions.Events.Outbound;
using Xam.Plugin.Abstractions.DTO;
using Android.Net.Http;

namespace Xam.Plugin.Droid.Extras
{
    public class FormsWebViewChromeClient : WebChromeClient
    {
        FormsWebViewRenderer Renderer;
        FormsWebView Element;

        public FormsWebViewChromeClient(FormsWebView element, FormsWebViewRenderer renderer)
        {
            this.Renderer = renderer;
            this.Element = element;
        }

        public override bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result)
        {
            if (message == "NativeBridgeCall")
            {
                // defaultValue = JSON Event Data
                result.Confirm("");
                Element.InvokeEvent(WebViewEventType.JavaScriptCall,
                    new JavaScriptCallDelegate(Element, defaultValue));
                return true;
            }
            else if (message == "NativeBridgeEvent")
            {
                // defaultValue = Event name
                result.Confirm("");
                Element.InvokeEvent(WebViewEventType.JavaScriptEvent,
                    new JavaScriptEventDelegate(Element, defaultValue));
                return true;
            }
            return base.OnJsPrompt(view, url, message, defaultValue, result);
        }
    }
}
