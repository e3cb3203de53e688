/*
 * Hosts the Xamarin.Forms app in a single-task activity and passes Android callbacks on to the web
 * layer through WebViewRequestHandler. OnCreate sets up Forms, the status bar, the Firebase topic
 * and the notification channel. It then reads push extras and a scheme URL from the launching
 * intent; OnNewIntent repeats these two steps for intents delivered to the running instance. Image
 * picking, camera capture and sign-in finish in OnActivityResult, which matches the request code
 * and completes the public TaskCompletionSource properties, so those must be set before the
 * matching activity is started. Permission results are turned into named events for the web layer.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Util;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Firebase.Iid;
using Firebase.Messaging;

using Android.Gms.Common;
using Android;
using Android.Graphics;
using Android.Database;
using Android.Provider;
using Java.IO;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Webkit;

using Plugin.CurrentActivity;
using Plugin.Fingerprint;

namespace CYLAREX.Droid
{
    [Activity(MainLauncher = false,
               ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
               LaunchMode = LaunchMode.SingleTask,
               ScreenOrientation = ScreenOrientation.Portrait,
               Exported = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// File path the camera writes to. It must be set before a PickImageId_TAKEPICTURE request
        /// starts, because OnActivityResult reads the photo back from this path.
        /// </summary>
        public string currentPhotoPath;

        /// <summary>
        /// Request codes that OnActivityResult compares against to decide how a returned image is
        /// processed.
        /// </summary>
        public static readonly int PickImageId = 1000;
        public static readonly int PickImageId_RAW=1001;
        public static readonly int PickImageId_QRCODE = 1002;
        public static readonly int PickImageId_RESIZE = 1005;

        public static readonly  int PickImageId_TAKEPICTURE_THUMBNAIL = 1003;
        public static readonly int PickImageId_TAKEPICTURE_ORIGINAL = 1004;
        public static readonly int REQUEST_OAUTH = 2001;

        public static readonly string PARSED_JSON_FILE = "parse_result.json";

        /// <summary>
        /// Completed once per picking request, with an image stream or null.
        /// TaskCompletionSource.SetResult throws if the task is already completed, so each request
        /// needs a fresh source.
        /// </summary>
        public TaskCompletionSource<Stream> PickImageTaskCompletionSource { set; get; }
        /// <summary>
        /// Completed with true on an Ok REQUEST_OAUTH result and with false on Canceled.
        /// </summary>
        public TaskCompletionSource<bool> SignInAcct { set; get; }

        /// <summary>
        /// Returns the most recently created MainActivity; it is null until the first OnCreate
        /// runs.
        /// </summary>
        public static MainActivity CurrentActivity
        {
            get
            {
                return MainActivity.instance;
            }
        }

        static MainActivity instance = null;


        protected override void OnCreate(Bundle bundle)
        {
            // Assigned first, so CurrentActivity is available to everything that runs later in
            // OnCreate.
            instance = this;

            base.OnCreate(bundle);

            // Registered as a lambda, so the fingerprint plugin gets whichever activity is current
            // when it runs, not necessarily this instance.
            CrossFingerprint.SetCurrentActivityResolver(() => CrossCurrentActivity.Current.Activity);

            // Forms must be initialised before LoadApplication receives the App.
            global::Xamarin.Forms.Forms.Init(this, bundle);

            this.Window.SetSoftInputMode(SoftInput.AdjustResize);
            LoadApplication(new App());

            // Depends on Application.Current, so it must stay after the App is created; it matches
            // the AdjustResize mode already set on the window.
            global::Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);

            //全屏的狀態調整
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.DecorView.SystemUiVisibility = StatusBarVisibility.Visible;

                // 把_statusBarHeight 設定為0
                var statusBarHeightField = typeof(FormsAppCompatActivity).GetField("_statusBarHeight", BindingFlags.NonPublic | BindingFlags.Instance);
                // The private _statusBarHeight field is looked up by reflection; when no such
                // field exists the lookup returns null and this step is skipped.
                if (statusBarHeightField != null)
                    statusBarHeightField.SetValue(this, 0);

                // Opaque black: red, green and blue are 0 and alpha is 255.
                Window.SetStatusBarColor(new Android.Graphics.Color(0, 0, 0, 255));
            }

            // IsPlayServicesAvailable either returns true or throws, so a device without Play
            // Services does not get past this call.
            if (IsPlayServicesAvailable())
            {
                // Each device that gets here joins the topic all, so pushes sent to that topic
                // reach it.
                FirebaseMessaging.Instance.SubscribeToTopic("all");
                CreateNotificationChannel();
            }

            // On a cold start from a tapped notification, the launching intent carries that
            // notification's extras.
            UpdatePendingPushNotification();
            OpenSchemeURL();
        }

        /// <summary>
        /// On Android 13 (Tiramisu) and later, asks for notification permission each time the
        /// activity starts and the permission is not yet granted. The answer arrives in
        /// OnRequestPermissionsResult as a permissionAllowNotification or
        /// permissionRejectNotification event.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            var perm = new string[] {
                Manifest.Permission.PostNotifications
            };

            // Earlier versions allow notifications without a runtime request.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
            {
                return;
            }

            // 判斷當前權限狀態
            if (this.CheckSelfPermission(Manifest.Permission.PostNotifications) != Permission.Granted)
            {
                base.RequestPermissions(perm, 0);

            }
        }

        /// <summary>
        /// Because of the SingleTask launch mode, a tapped notification or link reaches the running
        /// activity here instead of through OnCreate.
        /// </summary>
        protected override void OnNewIntent(Intent newIntent)
        {
            base.OnNewIntent(newIntent);

            // Make sure we'll be able to access any new intent data
            Intent = newIntent;

            // Record any data that came with this new intent
            UpdatePendingPushNotification();


            // trigger 重新確認通知
            WebViewRequestHandler.Instance.SendEvent("pendingNotification", null);

            OpenSchemeURL();
        }

        /// <summary>
        /// Builds an event name from the first permission and sends it to the web layer. Only
        /// exactly one granted result counts as allowed. Any other non-empty result, such as a
        /// denial or a request for several permissions, is reported as a reject named after the
        /// first permission. Unlisted permissions fall into the Phone name; for example, a granted
        /// location request sends permissionAllowPhone.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
            {
                string eventName = "permissionAllow";
                {
                    switch (permissions[0])
                    {
                        case Android.Manifest.Permission.ReadPhoneState:
                            eventName = eventName + "Phone";
                            break;
                        case Android.Manifest.Permission.Camera:
                            eventName = eventName + "Camera";
                            break;
                        case Android.Manifest.Permission.WriteExternalStorage:
                            eventName = eventName + "WriteExternalStorage";
                            break;
                        case Android.Manifest.Permission.PostNotifications:
                            eventName = eventName + "Notification";
                            break;
                        default:
                            eventName = eventName + "Phone";
                            break;
                    }
                    WebViewRequestHandler.Instance.SendEvent(eventName, null);
                }
            }
            else if (permissions.Length > 0)
            {
                string eventName = "permissionReject";
                {
                    switch (permissions[0])
                    {
                        case Android.Manifest.Permission.ReadPhoneState:
                            eventName = eventName + "Phone";
                            break;
                        case Android.Manifest.Permission.Camera:
                            eventName = eventName + "Camera";
                            break;
                        case Android.Manifest.Permission.WriteExternalStorage:
                            eventName = eventName + "WriteExternalStorage";
                            break;
                        case Android.Manifest.Permission.PostNotifications:
                            eventName = eventName + "Notification";
                            break;
                        default:
                            eventName = eventName + "Phone";
                            break;
                    }
                    WebViewRequestHandler.Instance.SendEvent(eventName, null);
                }
            }
        }

        /// <summary>
        /// Completes the pending task that matches the request code. A canceled picker or a missing
        /// result intent completes PickImageTaskCompletionSource with null, and unknown request
        /// codes are ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            // The four gallery codes share the copy step and differ only in resizing: PickImageId
            // is resized to 128 by 128, RESIZE uses ResizeQRImage with 1000, QRCODE with 500, and
            // RAW, the remaining case, with 600.
            if (requestCode == PickImageId || requestCode == PickImageId_RAW || requestCode == PickImageId_QRCODE || requestCode == PickImageId_RESIZE)
            {
                // 從相簿選取照片
                if ((resultCode == Result.Ok) && (intent != null))
                {
                    Android.Net.Uri uri = intent.Data;
                    Stream stream = ContentResolver.OpenInputStream(uri);
                    using (var memoryStream = new MemoryStream())
                    {
                        // The content stream is copied into memory and closed before resizing,
                        // because the resize helpers take a byte array.
                        stream.CopyTo(memoryStream);
                        stream.Dispose();
                        if (requestCode == PickImageId)
                        {
                            PickImageTaskCompletionSource.SetResult(new MemoryStream(ImagePicker_Android.ResizeImage(memoryStream.ToArray(), 128, 128)));
                        }
                        else if (requestCode == PickImageId_RESIZE)
                        {
                            PickImageTaskCompletionSource.SetResult(new MemoryStream(ImagePicker_Android.ResizeQRImage(memoryStream.ToArray(), 1000)));
                        }
                        else if (requestCode == PickImageId_QRCODE)
                        {
                            PickImageTaskCompletionSource.SetResult(new MemoryStream(ImagePicker_Android.ResizeQRImage(memoryStream.ToArray(), 500)));
                        }
                        else
                        {
                            PickImageTaskCompletionSource.SetResult(new MemoryStream(ImagePicker_Android.ResizeQRImage(memoryStream.ToArray(), 600)));
                        }
                    }
                }
                else
                {
                    PickImageTaskCompletionSource.SetResult(null);
                }

            }
            else if(requestCode == PickImageId_TAKEPICTURE_THUMBNAIL)
            {
                // 拍照
                if ( resultCode == Result.Ok)
                {
                    // The camera's result intent is not read; the photo is loaded from
                    // currentPhotoPath as a file URI.
                    Android.Net.Uri uri = Android.Net.Uri.FromFile(new Java.IO.File(currentPhotoPath));
                    Stream stream = ContentResolver.OpenInputStream(uri);
                    using (var memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        stream.Dispose();
                        PickImageTaskCompletionSource.SetResult(new MemoryStream(ImagePicker_Android.ResizeQRImage(memoryStream.ToArray(), 1000)));
                    }
                }
                else
                {
                    // TrySetResult, unlike the SetResult calls elsewhere, does nothing if the task
                    // is already completed.
                    PickImageTaskCompletionSource.TrySetResult(null);
                }

            }
            else if (requestCode == PickImageId_TAKEPICTURE_ORIGINAL)
            {
                // 拍照
                if ((resultCode == Result.Ok))
                {
                    Android.Net.Uri uri = Android.Net.Uri.FromFile(new Java.IO.File(currentPhotoPath));
                    Stream stream = ContentResolver.OpenInputStream(uri);
                    using (var memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        stream.Dispose();
                        // The ORIGINAL request returns the captured bytes unchanged.
                        PickImageTaskCompletionSource.SetResult(new MemoryStream(memoryStream.ToArray()));
                    }
                }
                else
                {
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
            else if(requestCode == REQUEST_OAUTH)
            {
                // Result codes other than Ok and Canceled leave SignInAcct uncompleted.
                if (resultCode == Result.Ok)
                {
                    SignInAcct.SetResult(true);
                }
                else if (resultCode == Result.Canceled)
                {
                    SignInAcct.SetResult(false);
                }
            }
        }

        /// <summary>
        /// Returns true on success. Otherwise it shows a toast and throws; the exception carries
        /// Play Services' own error text when the error is user resolvable.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                Toast.MakeText(global::Android.App.Application.Context, "您的裝置不支援推播服務", ToastLength.Short).Show();
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    throw new Exception(GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                    throw new Exception("This device 不支援 Goole Play Services");
            }
            else
            {
                return true;
            }
        }

        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the

                // support library). There is no need to create a notification

                // channel on older versions of Android.

                return;
            }

            // Uses the same id that FirebaseMessagingService posts to, with default importance.
            var channel = new NotificationChannel(FirebaseMessagingService.CHANNEL_ID,
                                                  "通知",
                                                  NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        /// <summary>
        /// Copies the five push extras that FirebaseMessagingService put on the notification intent
        /// into the shared static state. Missing extras become null, so an intent without push data
        /// clears the pending notification.
        /// </summary>
        void UpdatePendingPushNotification()
        {
            var title = Intent.GetStringExtra("title");
            var body = Intent.GetStringExtra("body");
            var message = Intent.GetStringExtra("message");
            var type = Intent.GetStringExtra("type");
            var TxnID = Intent.GetStringExtra("TxnID");
            FirebaseMessagingService.UpdatePendingPushNotification(title, body, message, type, TxnID);
        }

        /// <summary>
        /// Passes any schemeURL extra to the web handler; a missing extra gives null. Any exception
        /// from the logging or the handler is caught and logged, so it never stops OnCreate or
        /// OnNewIntent.
        /// </summary>
        void OpenSchemeURL()
        {
            var schemeURL = Intent.GetStringExtra("schemeURL");
            try
            {
                Log.Debug("@@@@ pendingOpenSechemeURL", schemeURL);
                WebViewRequestHandler.Instance.OpenSechemeURL(schemeURL);
            }
            catch
            {
                Log.Debug("@@@@ pendingOpenSechemeURL", "null");
            }
        }
    }
}
