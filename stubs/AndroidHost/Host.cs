// The stand-in phone's host: starts the app from its [Application] and launcher activity, then plays the web page and the phone's user, one command a line.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Net.Http;
using Android.Runtime;
using Android.Webkit;
using AndroidX.Core.App;
using Firebase.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;

namespace AndroidHost
{
    public static class Host
    {
        static readonly Assembly App = typeof(CYLAREX.Droid.MainActivity).Assembly;
        static int lastCallId;

        public static void Start(string device = null, string data = null)
        {
            Phone.Reset(device, data);
            lastCallId = 0;
            var application = (Application)Activator.CreateInstance(App.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            var launcher = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Run(() =>
            {
                application.OnCreate();
                Activity.Start(new Intent(application, launcher));
            });
        }

        static void Run(Action action)
        {
            Phone.Post(action);
            try
            {
                Phone.RunPending();
            }
            catch (Exception e)
            {
                Phone.Print("log", "E/AndroidRuntime: FATAL EXCEPTION: " + e.GetType().FullName + ": " + e.Message + e.StackTrace);
            }
        }

        static WebView Page => (WebView)(Activity.Resumed?.ContentView?.Find(v => v is WebView) ?? throw new InvalidOperationException("the app is not on screen"));

        public static void Command(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var arg = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (words[0])
                {
                    case "call":
                        var call = arg.Split(' ', 2);
                        var json = new JObject { ["Name"] = call[0], ["CallId"] = (++lastCallId).ToString(), ["Payload"] = call.Length > 1 ? JArray.Parse(call[1]) : new JArray() };
                        var page = Page;
                        Run(() => page.Prompt("NativeBridgeCall", json.ToString(Formatting.None)));
                        break;
                    case "event":
                        page = Page;
                        Run(() => page.Prompt("NativeBridgeEvent", new JObject { ["Name"] = arg }.ToString(Formatting.None)));
                        break;
                    case "push":
                        var intent = new Intent();
                        foreach (var field in JObject.Parse(arg).Properties()) intent.PutExtra(field.Name, (string)field.Value);
                        Run(() => FirebaseMessagingService.Deliver(intent));
                        break;
                    case "tap-notification":
                        var notification = NotificationManagerCompat.Posted.ElementAtOrDefault(int.Parse(arg) - 1) ?? throw new InvalidOperationException("no such notification");
                        Run(() => NotificationManagerCompat.Tap(notification));
                        break;
                    case "tap":
                        var view = Activity.Resumed.ContentView.FindViewById<Android.Views.View>((int)typeof(CYLAREX.Droid.Resource.Id).GetField(arg).GetValue(null))
                            ?? throw new InvalidOperationException("no such view on screen");
                        Run(() => view.PerformClick());
                        break;
                    case "back":
                        Run(() => Activity.Resumed?.OnBackPressed());
                        break;
                    case "load":
                        page = Page;
                        Run(() => page.FollowLink(arg));
                        break;
                    case "ssl-error":
                        page = Page;
                        var error = Enum.Parse<SslErrorType>(arg, true);
                        Run(() => page.ReportSslError(error));
                        break;
                    default:
                        throw new ArgumentException("unknown command");
                }
            }
            catch (Exception e)
            {
                Phone.Print("error", line + ": " + e.Message);
            }
        }

        public static void Main(string[] args)
        {
            Start(Option(args, "--device"), Option(args, "--data"));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim() != "") Command(line);
            }
        }

        static string Option(string[] args, string name) => Array.IndexOf(args, name) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }
}
