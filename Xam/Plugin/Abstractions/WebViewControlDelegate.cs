/*
 * JavaScript that gives the page its NativeBridge. call numbers each request, keeps its promise
 * resolver under that id and prompts 'NativeBridgeCall' with the JSON. onResponse resolves the
 * stored resolver and forgets it, and csharp() posts to the 'bridge' object that the renderer
 * adds.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Xam.Plugin.Abstractions
{
    /// <summary>The page's half of the bridge, injected after each page load.</summary>
    public static class WebViewControlDelegate
    {
        public static readonly List<string> InjectedScripts = new List<string>();

        public const string InjectedFunction =
            "window.NativeBridge={_id:0,_calls:{},_events:{}," +
            "call:function(n,a){var id=String(++this._id);return new Promise(function(r){NativeBridge._calls[id]=r;prompt('NativeBridgeCall',JSON.stringify({Name:n,CallId:id,Payload:a||[]}));});}," +
            "event:function(n){prompt('NativeBridgeEvent',JSON.stringify({Name:n}));}," +
            "on:function(n,f){this._events[n]=f;}," +
            "onResponse:function(id,r){var c=this._calls[id];delete this._calls[id];if(c)c(r);}," +
            "onEvent:function(e){var f=this._events[e.Name];if(f)f(e.Result);}};" +
            "function csharp(data){bridge.invokeAction(data);}";

        public static string GenerateFunctionScript(string name)
        {
            // For the name "save" this gives function
            // save(str){csharp(JSON.stringify({action:"save",data:str}));}.
            return "function " + name + "(str){csharp(JSON.stringify({action:" + JsonConvert.SerializeObject(name) + ",data:str}));}";
        }
    }
}
