/*
 * Java object exposed to the page's JavaScript; its invokeAction method passes a string to the
 * renderer's OnScriptNotify. The renderer is held weakly, so calls that arrive after it has been
 * collected are dropped.
 */
using System;
using Android.Webkit;
using Java.Interop;
using JavaObject = Java.Lang.Object;

namespace Xam.Plugin.Droid.Extras
{
    public class FormsWebViewJSBridge : JavaObject
    {
        readonly WeakReference<FormsWebViewRenderer> Renderer;

        public FormsWebViewJSBridge(FormsWebViewRenderer renderer)
        {
            Renderer = new WeakReference<FormsWebViewRenderer>(renderer);
        }

        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            if (Renderer != null && Renderer.TryGetTarget(out var hybridRenderer))
            {
                hybridRenderer.OnScriptNotify(data);
            }
        }
    }
}
