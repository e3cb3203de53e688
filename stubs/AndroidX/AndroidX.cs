// Stand-in for AndroidX Core: notifications (each posted one printed, kept for the host to tap) and FileProvider over the manifest's paths file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Stubs;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Style : Java.Lang.Object { }

        public class BigTextStyle : Style
        {
            internal string Text;
            public BigTextStyle(Builder builder) { }
            public BigTextStyle BigText(string cs) { Text = cs; return this; }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();
            public Builder(Context context, string channelId) { notification.Channel = channelId; }
            /// <summary>
            /// This stub ignores the small icon and, below, the sound; AndroidX stores both on the
            /// notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            /// <summary>
            /// Here a big-text style replaces the content text; in AndroidX the content text stays
            /// and the big text shows when the notification is expanded.
            /// </summary>
            public Builder SetStyle(Style style) { if (style is BigTextStyle big) notification.Text = big.Text; return this; }
            public Notification Build() => notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static readonly List<Notification> Posted = new List<Notification>();
        static NotificationManagerCompat() { Phone.Resetting += Posted.Clear; }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>
        /// The id is ignored here and each call adds an entry, whereas Android replaces a posted
        /// notification that has the same id.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            Posted.Add(notification);
            Phone.Print("notification", "#" + Posted.Count + " [" + notification.Channel + "] " + notification.Title + ": " + notification.Text);
        }

        public static void Tap(Notification notification)
        {
            if (notification.AutoCancel) Posted[Posted.IndexOf(notification)] = null;
            Android.App.Activity.Start(notification.ContentIntent.Intent);
        }
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider : ContentProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var provider = Context.Manifest.Descendants("provider").First(p => (string)p.Attribute(Context.AndroidNs + "authorities") == authority);
            var paths = (string)provider.Element("meta-data").Attribute(Context.AndroidNs + "resource");
            foreach (var root in XElement.Load(Path.Combine(Phone.AppDir, "Resources", "xml", paths.Substring(paths.IndexOf('/') + 1) + ".xml")).Elements())
            {
                var dir = root.Name.LocalName switch { "cache-path" => context.CacheDir.AbsolutePath, "files-path" => context.FilesDir.AbsolutePath, _ => null };
                var folder = Path.Combine(dir ?? "", (string)root.Attribute("path") ?? "");
                if (dir != null && file.AbsolutePath.StartsWith(folder))
                    return ContentResolver.Publish("content://" + authority + "/" + root.Attribute("name").Value + "/" + file.AbsolutePath.Substring(folder.Length).TrimStart('/'), file.AbsolutePath);
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}
