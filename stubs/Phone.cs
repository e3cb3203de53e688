// Stand-in phone's core: the device profile, the per-run storage, the main-thread queue and the printed effects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class Phone
    {
        public static JObject Profile = new JObject();
        public static string DataDir;
        public static string ProfileDir;
        public static readonly string AppDir = AppContext.BaseDirectory;
        public static Action<string> Output = Console.WriteLine;
        public static event Action Resetting;
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly SynchronizationContext main = new MainThread();

        public static void Reset(string profileFile = null, string dataDir = null)
        {
            profileFile = profileFile ?? Path.Combine(AppDir, "device.json");
            ProfileDir = Path.GetDirectoryName(Path.GetFullPath(profileFile));
            Profile = File.Exists(profileFile) ? JObject.Parse(File.ReadAllText(profileFile)) : new JObject();
            DataDir = Path.GetFullPath(dataDir ?? Directory.CreateTempSubdirectory("phone").FullName);
            lock (queue) queue.Clear();
            Resetting?.Invoke();
        }

        public static T Get<T>(string key, T fallback = default) => Profile.SelectToken(key) is JToken t && t.Type != JTokenType.Null ? t.ToObject<T>() : fallback;

        public static string ProfileFile(string key) => Get<string>(key) is string name ? Path.Combine(ProfileDir, name) : null;

        public static string Storage(params string[] parts)
        {
            var path = Path.Combine(DataDir, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public static void Print(string kind, string detail) => Output(kind + ": " + detail);

        public static void Post(Action action)
        {
            lock (queue) queue.Enqueue(action);
        }

        public static void RunPending()
        {
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(main);
            try
            {
                while (true)
                {
                    Action next;
                    lock (queue)
                    {
                        if (queue.Count == 0) break;
                        next = queue.Dequeue();
                    }
                    next();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        class MainThread : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
        }
    }
}
