/*
 * Runs the app on the simulated phone and checks its behaviour through printed lines and bridge
 * answers. Each test starts the app, sometimes after editing the device profile handed to Start.
 * It then issues commands such as pushes, taps, back and bridge events, and asserts on Lines and
 * on what Call, Result, Sent and Response return. A later Start within the same test runs the app
 * again under a changed profile.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xam.Plugin.Abstractions;
using Xunit;

namespace CYLAREX.Tests
{
    public class AndroidAppTests : AppTest
    {
        [Fact]
        public void AppStartsWithThePageLoadedAndNotificationsSetUp()
        {
            Start();
            var expected = new[]
            {
                "window: SplashActivity started", "window: SplashActivity finished", "window: MainActivity started",
                "log: D/FirebaseMessaging: Subscribed to topic all", "notification: channel valnetix_channel \"通知\"",
                "permission: asked android.permission.POST_NOTIFICATIONS", "window: load file:///android_asset/index.html",
                "js: " + WebViewControlDelegate.InjectedFunction, "js: NativeBridge.onEvent({\"Name\":\"permissionAllowNotification\",\"Result\":null})"
            };
            // Intersect keeps the printed lines found in expected, once each and in printing
            // order. So this holds when every expected line appeared and their first appearances
            // came in this order, whatever else was printed between them.
            Assert.Equal(expected, Lines.Intersect(expected));
        }

        [Fact]
        public void NotificationPermissionIsAskedOnSdk33Only()
        {
            // POST_NOTIFICATIONS is asked for only from SDK 33, and refusing it yields one
            // permissionRejectNotification event. On SDK 28 nothing is asked, yet the notification
            // channel is still created.
            Start(p => p["permissions"]["android.permission.POST_NOTIFICATIONS"] = false);
            Assert.Equal(1, Sent("permissionRejectNotification"));
            Start(p => p["sdk"] = 28);
            Assert.DoesNotContain(Lines, l => l.StartsWith("permission:"));
            Assert.Contains("notification: channel valnetix_channel \"通知\"", Lines);
        }

        [Fact]
        public void PushesPostNotificationsThatBringTheirExtrasIn()
        {
            Start();
            Command("event nativeBridgeReady");
            // The push shows as notification #1 but reaches the page only when tapped.
            // getSchemeUrl then hands the URL out once and afterwards answers an empty string.
            Command("push {\"gcm.notification.title\":\"Paid\",\"gcm.notification.body\":\"NT$100\",\"TxnID\":\"T1\",\"schemeURL\":\"app://pay/T1\"}");
            Assert.Contains("notification: #1 [valnetix_channel] Paid: NT$100", Lines);
            Assert.Equal(0, Sent("pendingNotification"));
            Command("tap-notification 1");
            Assert.Equal(1, Sent("pendingNotification"));
            Assert.Equal(1, Sent("pendingOpenSechemeURL"));
            Assert.Equal("app://pay/T1", (string)Result("getSchemeUrl"));
            Assert.Equal("", (string)Result("getSchemeUrl"));

            // A Verify push is sent as pendingNotification without any tap, raising the count from
            // 1 to 2.
            Command("push {\"gcm.notification.title\":\"Verify\",\"gcm.notification.body\":\"Approve?\",\"type\":\"Verify\"}");
            Assert.Equal(2, Sent("pendingNotification"));
            Assert.Equal("Verify", (string)JObject.Parse((string)Result("getPendingPushNotification", "false"))["type"]);
        }

        [Fact]
        public void NotificationTappedAfterBackStartsTheAppAnew()
        {
            Start();
            Command("push {\"gcm.notification.title\":\"Paid\",\"gcm.notification.body\":\"NT$100\",\"TxnID\":\"T2\",\"schemeURL\":\"app://pay/T2\"}");
            // After back finishes MainActivity, the tap starts it again and the push data carries
            // over. Its scheme URL is not sent as pendingOpenSechemeURL, though, and is read once
            // through getSchemeUrl instead.
            Command("back");
            Assert.Equal("window: MainActivity finished", Lines.Last());
            Command("tap-notification 1");
            Assert.Equal(2, Lines.Count(l => l == "window: MainActivity started"));
            Assert.Equal("T2", (string)JObject.Parse((string)Result("getPendingPushNotification", "false"))["TxnID"]);
            Command("event nativeBridgeReady");
            Assert.Equal(0, Sent("pendingOpenSechemeURL"));
            Assert.Equal("app://pay/T2", (string)Result("getSchemeUrl"));
            Assert.Equal("", (string)Result("getSchemeUrl"));
        }

        [Fact]
        public void LineMessageNeedsLine()
        {
            Start();
            Assert.Equal("success", (string)Call("sendLineMessage", "hi")["Status"]);
            Assert.Contains("intent: android.intent.action.SEND text/plain jp.naver.line.android {android.intent.extra.TEXT=hi}", Lines);
            // Without that package in the profile's packages, the same call answers error.
            Start(p => ((JObject)p["packages"]).Remove("jp.naver.line.android"));
            Assert.Equal("error", (string)Call("sendLineMessage", "hi")["Status"]);
        }

        [Fact]
        public void SecurityChecksReadThePhone()
        {
            Start();
            Assert.Equal(new[] { false, false, false, false }, new[] { "isRooted", "isAppSignatureValid", "isRunOnEmulator", "isUSBdebugging" }.Select(c => (bool)Result(c)));
            // All four checks are false on the default profile. Test-keys tags, a generic build
            // fingerprint and adb_enabled 1 turn isRooted, isRunOnEmulator and isUSBdebugging
            // true, while isAppSignatureValid stays false in both runs.
            Start(p =>
            {
                p["build"]["Tags"] = "test-keys";
                p["build"]["Fingerprint"] = "generic/sdk_gphone_x86/generic_x86:13/TE1A/1:userdebug/test-keys";
                p["settings"]["adb_enabled"] = 1;
                p.Remove("signature");
            });
            Assert.Equal(new[] { true, false, true, true }, new[] { "isRooted", "isAppSignatureValid", "isRunOnEmulator", "isUSBdebugging" }.Select(c => (bool)Result(c)));
        }

        [Fact]
        public void PickedImagesAreSizedByType()
        {
            Start();
            // RAW comes back at 600x450, RESIZE and QRCODE keep its 4:3 shape at 1000x750 and
            // 500x375, and profileImage becomes 128x128.
            Assert.Equal(new[] { "128x128", "1000x750", "500x375", "600x450" }, new[] { "profileImage", "RESIZE", "QRCODE", "RAW" }.Select(t => Size(Result("pickImage", t))));
            Assert.Contains("intent: android.intent.action.CHOOSER {android.intent.extra.INTENT=android.intent.action.GET_CONTENT image/*, android.intent.extra.TITLE=Select Picture}", Lines);
            Assert.Equal("64x32", Size(Result("resizeImage", Image("gallery.png"), "64", "32")));
            // With no gallery image the pick still succeeds, but with a null result.
            Start(p => p.Remove("gallery"));
            AssertJson("{'Status':'success','Result':null}", Call("pickImage", "RAW"));
        }

        [Fact]
        public void PicturesAreTakenWithTheCamera()
        {
            Start();
            Assert.Equal("750x1000", Size(Result("takePicture", "RESIZE")));
            // RAW returns camera.png as a PNG data URI, which is compared after cutting off its
            // prefix.
            Assert.Equal(Image("camera.png"), ((string)Result("takePicture", "RAW")).Substring("data:image/png;base64,".Length));
            Assert.Contains(Lines, l => l.StartsWith("intent: android.media.action.IMAGE_CAPTURE {output=content://com.cylarex.droid.provider/images/JPEG_"));
            Start(p => p.Remove("camera"));
            AssertJson("{'Status':'success','Result':null}", Call("takePicture", "RAW"));
        }

        [Fact]
        public void PicturesAreSavedAndShared()
        {
            Start();
            // Mode 0 saves the picture and shows the save toast, while mode 1 opens a share
            // chooser with a media content URI.
            Call("doPicture", "saved.png", Image("camera.png"), "0");
            Assert.Equal("toast: 儲存完成", Lines.Last());
            Assert.Equal("480x640", Size(File.ReadAllBytes(Path.Combine(DataDir, "sdcard/Pictures/saved.png"))));
            Call("doPicture", "shared.png", Image("camera.png"), "1");
            Assert.Equal("intent: android.intent.action.CHOOSER {android.intent.extra.INTENT=android.intent.action.SEND image/* {android.intent.extra.STREAM=content://media/external/images/media/2}, android.intent.extra.TITLE=選擇分享工具}", Lines.Last());

            // On SDK 28 the saved file goes under Pictures/VALNETIX, and the shared one is written
            // to the app cache and sent through the app's provider.
            Start(p => p["sdk"] = 28);
            Call("doPicture", "saved.png", Image("camera.png"), "0");
            Assert.True(File.Exists(Path.Combine(DataDir, "sdcard/Pictures/VALNETIX/saved.png")));
            Call("doPicture", "shared.png", Image("camera.png"), "1");
            Assert.True(File.Exists(Path.Combine(DataDir, "data/data/com.cylarex.droid/cache/images/shared.png")));
            Assert.Contains("android.intent.action.SEND content://com.cylarex.droid.provider/images/shared.png image/png", Lines.Last());
        }

        [Fact]
        public void BarcodesAreScannedByCameraOrFromTheGallery()
        {
            Start();
            Assert.Equal("CYLAREX-CAMERA-QR", (string)Result("scanBarcode"));
            // The line before last shows the scanner page popped after the camera image was
            // decoded.
            Assert.Equal("page: popped ScannerPage", Lines[^2]);

            Start(p => p["camera"] = "blank.png");
            // With a blank camera image the call has no immediate answer. Tapping the gallery
            // button decodes the gallery image, tapping close answers an empty string, and both
            // answers arrive later through Response.
            Assert.Null(Call("scanBarcode"));
            Command("tap toolbar_item_photo_library");
            Assert.Equal("CYLAREX-GALLERY-QR", (string)Response(1)["Result"]);
            Assert.Null(Call("scanBarcode"));
            Command("tap close_iv");
            Assert.Equal("", (string)Response(2)["Result"]);

            // With both images blank, the gallery tap shows the no-QR toast and the call answers
            // an empty string.
            Start(p => { p["camera"] = "blank.png"; p["gallery"] = "blank.png"; });
            Call("scanBarcode");
            Command("tap toolbar_item_photo_library");
            Assert.Contains("toast: 未偵測到QR-Code", Lines);
            Assert.Equal("", (string)Response(1)["Result"]);
        }
    }
}
