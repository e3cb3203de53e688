/*
 * Runs the app through the host on a device profile copied from device.json and optionally edited,
 * and records every line the stub phone writes. Tests send bridge calls as host commands and read
 * each answer back from the recorded lines by the response prefix for that call's id, so Start
 * must come before any call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Stubs;
using Xunit;

namespace CYLAREX.Tests
{
    /// <summary>Starts the app through the host on a profile changed from device.json, and plays the page.</summary>
    public abstract class AppTest
    {
        protected readonly List<string> Lines = new List<string>();
        protected string DataDir;
        int calls;

        /// <summary>
        /// Output is hooked and the list cleared before Host.Start, so start-up lines are kept and
        /// an earlier start's lines are not; passing a previous DataDir reuses its stored data.
        /// </summary>
        protected void Start(Action<JObject> change = null, string dataDir = null)
        {
            var profile = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "device.json")));
            change?.Invoke(profile);
            var file = Path.Combine(AppContext.BaseDirectory, "test-device.json");
            File.WriteAllText(file, profile.ToString());
            Phone.Output = Lines.Add;
            Lines.Clear();
            // Call predicts ids by counting its own calls since Start; a call sent through Command
            // is not counted and would shift every later id.
            calls = 0;
            Host.Start(file, dataDir);
            DataDir = Phone.DataDir;
        }

        protected void Command(string line) => Host.Command(line);

        /// <summary>A bridge call; the page's answer (Status, Result), or null when none came.</summary>
        protected JObject Call(string name, params string[] args)
        {
            Host.Command("call " + name + " " + JsonConvert.SerializeObject(args));
            return Response(++calls);
        }

        protected JObject Response(int callId)
        {
            // The closing quote and comma keep id 1 from matching id 12; from
            // ...onResponse("3",{"Status":"success"}) the prefix and the final parenthesis are
            // cut, leaving the object.
            var prefix = "js: NativeBridge.onResponse(\"" + callId + "\",";
            var line = Lines.LastOrDefault(l => l.StartsWith(prefix));
            return line == null ? null : JObject.Parse(line.Substring(prefix.Length, line.Length - prefix.Length - 1));
        }

        protected JToken Result(string name, params string[] args) => Call(name, args)["Result"];

        protected int Sent(string eventName) => Lines.Count(l => l.StartsWith("js: NativeBridge.onEvent({\"Name\":\"" + eventName + "\""));

        /// <summary>Compares JSON by its text: xUnit compares two Json.NET values by their count of members alone.</summary>
        protected static void AssertJson(string expected, JToken actual) => Assert.Equal(JToken.Parse(expected).ToString(Formatting.None), actual?.ToString(Formatting.None));

        protected static string Image(string name) => Convert.ToBase64String(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, name)));

        protected static string Size(byte[] png)
        {
            using var bitmap = SKBitmap.Decode(png);
            return bitmap.Width + "x" + bitmap.Height;
        }

        protected static string Size(JToken dataUri) => Size(Convert.FromBase64String(((string)dataUri).Substring("data:image/png;base64,".Length)));
    }
}
