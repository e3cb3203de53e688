/*
 * Answers the web page's device requests on Android: device and app identity, runtime permissions,
 * pending push data, screenshot blocking, closing the app and TW Pay QR parsing. Calls reach
 * Android through Forms.Context or MainActivity.CurrentActivity, so they need the activity to
 * exist. Push data stays in FirebaseMessagingService's static fields until
 * ClearPendingPushNotification empties them. TWPay hands the QR text to InsertRecords, which walks
 * its id-length-value entries into a DataModel, then has the library save that model and reads the
 * saved JSON back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Views;
using CYLAREX;
using CYLAREX.Droid;
using Newtonsoft.Json.Linq;
using TW.Com.Cyberio.Twpaylib;

[assembly: Xamarin.Forms.Dependency(typeof(DeviceHelper_Android))]
namespace CYLAREX.Droid
{
    /// <summary>
    /// The page's device calls on Android. A permission name is the suffix of MainActivity's
    /// permission events, and the answer to a request reaches the page as one of those events.
    /// </summary>
    public class DeviceHelper_Android : IDeviceHelper
    {
        /// <summary>
        /// The keys are the names the page may pass to CheckPermission and GetPermission; any other
        /// name makes the indexer throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<string, string> PERMISSIONS = new Dictionary<string, string>
        {
            { "Phone", Android.Manifest.Permission.ReadPhoneState },
            { "Camera", Android.Manifest.Permission.Camera },
            { "WriteExternalStorage", Android.Manifest.Permission.WriteExternalStorage }
        };

        Context _Context
        {
            get { return global::Xamarin.Forms.Forms.Context; }
        }

        public void OpenSetting()
        {
            // The "package:" URI opens this app's system details screen, where the user can grant
            // a permission that was refused before.
            var intent = new Intent(Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + _Context.PackageName));
            _Context.StartActivity(intent);
        }

        public bool SendMessage(string msg)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.PutExtra(Intent.ExtraText, msg);
            intent.SetType("text/plain");
            // A chooser with no title lets the user pick the app to share through; true only means
            // the chooser was started, not that anything was sent.
            _Context.StartActivity(Intent.CreateChooser(intent, null));
            return true;
        }

        public bool CheckIOSRooted()
        {
            return false;
        }

        public string GetDeviceId()
        {
            return Settings.Secure.GetString(_Context.ContentResolver, Settings.Secure.AndroidId);
        }

        public string GetDeviceSerial()
        {
            return Build.Serial;
        }

        public int GetDeviceSdk()
        {
            return (int)Build.VERSION.SdkInt;
        }

        public string GetDeviceModel()
        {
            return Build.Model;
        }

        public bool CheckPermission(string name)
        {
            // Only Permission.Granted counts; a denied or never-asked permission gives false.
            return MainActivity.CurrentActivity.CheckSelfPermission(PERMISSIONS[name]) == Permission.Granted;
        }

        public bool GetPermission(string name)
        {
            if (CheckPermission(name))
            {
                return true;
            }
            // The request uses request code 0 and the user's answer arrives later through the
            // activity, so false here means only that the permission is not granted yet.
            MainActivity.CurrentActivity.RequestPermissions(new[] { PERMISSIONS[name] }, 0);
            return false;
        }

        public string GetAppVersion()
        {
            return _Context.PackageManager.GetPackageInfo(_Context.PackageName, 0).VersionName;
        }

        public string GetAppBuildNumber()
        {
            return _Context.PackageManager.GetPackageInfo(_Context.PackageName, 0).LongVersionCode.ToString();
        }

        public string GetAppBuildHash()
        {
            // The APK is streamed into SHA-256 rather than read whole; the 32-byte digest always
            // encodes to 44 Base64 characters ending in "=".
            using (var apk = File.OpenRead(_Context.ApplicationInfo.SourceDir))
            {
                return Convert.ToBase64String(SHA256.HashData(apk));
            }
        }

        public string GetFcmToken()
        {
            return FirebaseMessagingService.RegistrationID;
        }

        public IDictionary<string, string> GetPendingPushNotification()
        {
            // Gives null, not an empty dictionary, when nothing is pending.
            if (!FirebaseMessagingService.HasPendingPushNotification)
            {
                return null;
            }
            // Reading does not clear the notification; the same values come back until
            // ClearPendingPushNotification is called.
            return new Dictionary<string, string>
            {
                { "title", FirebaseMessagingService.PendingPushNotificationTitle },
                { "body", FirebaseMessagingService.PendingPushNotificationBody },
                { "message", FirebaseMessagingService.PendingPushNotificationMessage },
                { "type", FirebaseMessagingService.PendingPushNotificationType },
                { "TxnID", FirebaseMessagingService.PendingPushNotificationTxnID }
            };
        }

        public void ClearPendingPushNotification()
        {
            FirebaseMessagingService.ClearPendingPushNotification();
        }

        public void EnableScreenshot()
        {
            // Window flags must be changed on the UI thread, so the change is queued and the
            // method returns before the flag is cleared; clearing FLAG_SECURE allows screenshots
            // again.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => MainActivity.CurrentActivity.Window.ClearFlags(WindowManagerFlags.Secure));
        }

        public void DisableScreenshot()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => MainActivity.CurrentActivity.Window.AddFlags(WindowManagerFlags.Secure));
        }

        public void CloseApp()
        {
            // Finishes this activity and the ones below it in the task that share its affinity.
            MainActivity.CurrentActivity.FinishAffinity();
        }

        /// <summary>
        /// Parses an EMVCo payload into the TW Pay library's model and answers with the file it saves.
        /// </summary>
        public object TWPay(string qrcode)
        {
            var context = Android.App.Application.Context;
            var data = new DataModel();
            InsertRecords(new EmvcoModel(context), data, "", qrcode);
            data.SaveToJsonFile(context);
            // Saving must come first: the answer is that saved file read back from FilesDir,
            // parsed and returned as a JObject.
            return JObject.Parse(File.ReadAllText(Path.Combine(context.FilesDir.AbsolutePath, MainActivity.PARSED_JSON_FILE)));
        }

        /// <summary>
        /// Each entry is an id (2 digits), a length (2 digits) and the value; a value whose first
        /// entry's full id the model knows is a template, read again with this entry as parent.
        /// </summary>
        static void InsertRecords(EmvcoModel model, DataModel data, string parentTagID, string payload)
        {
            int i = 0;
            while (i < payload.Length)
            {
                var tagID = payload.Substring(i, 2);
                // The length is two decimal digits, so one value holds 0 to 99 characters; a
                // non-digit length throws FormatException, and a length that runs past the end
                // makes Substring throw.
                var length = int.Parse(payload.Substring(i + 2, 2));
                var value = payload.Substring(i + 4, length);
                data.InsertRecord(parentTagID, tagID, length, value);
                // For "26080004ABCD" the entry is id "26", length 8, value "0004ABCD"; if the
                // model knows "2600", the value is read again with parent "26", giving id "00",
                // length 4, value "ABCD".
                if (value.Length >= 2 && model.GetIndexByTagID(parentTagID + tagID + value.Substring(0, 2)) >= 0)
                {
                    InsertRecords(model, data, parentTagID + tagID, value);
                }
                i += 4 + length;
            }
        }
    }
}
