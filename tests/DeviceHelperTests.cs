/*
 * Checks the device bridge calls by their answers and by the lines the stub phone records, such as
 * intents, window states, log lines and events. Tests that restart on the saved DataDir show which
 * values outlive a start.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYLAREX.Tests
{
    public class DeviceHelperTests : AppTest
    {
        [Fact]
        public void SettingsAndMessagesOpenOtherScreens()
        {
            Start();
            Call("openSetting");
            Assert.Contains("intent: android.settings.APPLICATION_DETAILS_SETTINGS package:com.cylarex.droid", Lines);
            // The text travels as the extra of a SEND intent wrapped in a chooser whose title
            // extra is empty.
            Assert.Equal("success", (string)Call("sendMessage", "see you")["Status"]);
            Assert.Contains("intent: android.intent.action.CHOOSER {android.intent.extra.INTENT=android.intent.action.SEND text/plain {android.intent.extra.TEXT=see you}, android.intent.extra.TITLE=}", Lines);
        }

        [Fact]
        public void DeviceValuesComeFromThePhone()
        {
            Start();
            // Wrapping the three answers in one array checks their JSON types too, so the SDK
            // level must come back as a number.
            AssertJson("['5f2e8c1a9b3d4e70','unknown',33]", new JArray(Result("getDeviceId"), Result("getDeviceSerial"), Result("getDeviceSdk")));
        }

        [Fact]
        public void PermissionsAreCheckedAndAsked()
        {
            Start();
            Assert.False((bool)Result("checkPermission", "Camera"));
            // Asking answers false at once; the grant arrives only as a permissionAllow event,
            // after which both check and ask answer true, while Phone is refused and stays false.
            Assert.False((bool)Result("getPermission", "Camera"));
            Assert.Equal(1, Sent("permissionAllowCamera"));
            Assert.True((bool)Result("checkPermission", "Camera"));
            Assert.True((bool)Result("getPermission", "Camera"));
            Assert.False((bool)Result("getPermission", "Phone"));
            Assert.Equal(1, Sent("permissionRejectPhone"));
            Assert.False((bool)Result("checkPermission", "Phone"));
        }

        [Fact]
        public void AppValuesComeFromThePackage()
        {
            Start();
            Assert.Equal("1.0", (string)Result("getAppVersion"));
            Assert.Equal("1", (string)Result("getAppBuildNumber"));
            var apk = File.ReadAllBytes(typeof(Droid.MainActivity).Assembly.Location);
            // The hash must equal the base64 SHA-256 of the bytes of the assembly file that holds
            // MainActivity.
            Assert.Equal(Convert.ToBase64String(SHA256.HashData(apk)), (string)Result("getAppBuildHash"));
            var token = (string)Result("getFcmToken");
            Assert.Contains("log: D/VALNETIXFirebaseIIDService: Refreshed token: " + token, Lines);
            // Start clears Lines, so the equal token and the missing refresh log show that reusing
            // DataDir keeps the token.
            Start(null, DataDir);
            Assert.Equal(token, (string)Result("getFcmToken"));
            Assert.DoesNotContain(Lines, l => l.Contains("Refreshed token"));
        }

        [Fact]
        public void PendingPushNotificationIsReadAndCleared()
        {
            Start();
            AssertJson("null", Result("getPendingPushNotification", "true"));
            // Title and body come from the gcm.notification keys and the other fields pass through
            // unchanged.
            Command("push {\"gcm.notification.title\":\"Paid\",\"gcm.notification.body\":\"NT$100\",\"message\":\"m\",\"type\":\"Pay\",\"TxnID\":\"T3\"}");
            Command("tap-notification 1");
            const string expected = "{'title':'Paid','body':'NT$100','message':'m','type':'Pay','TxnID':'T3'}";
            // The answer is a JSON string; false leaves the notification pending, true returns and
            // clears it, so the third read gives JSON null.
            AssertJson(expected, JToken.Parse((string)Result("getPendingPushNotification", "false")));
            AssertJson(expected, JToken.Parse((string)Result("getPendingPushNotification", "true")));
            AssertJson("null", Result("getPendingPushNotification", "true"));
        }

        [Fact]
        public void WindowIsSecuredLitAndClosed()
        {
            Start();
            Call("disableScreenshot");
            // Each window change records one line giving brightness and flags together.
            Assert.Equal("window: MainActivity brightness -1, flags Secure", Lines[^1]);
            Call("enableScreenshot");
            Assert.Equal("window: MainActivity brightness -1, flags 0", Lines[^1]);
            Call("setScreenBrightness", "0.25");
            Assert.Equal(0.25, (double)Result("getScreenBrightness"));
            Call("closeApp");
            Assert.Equal("window: MainActivity finished", Lines[^1]);
        }

        [Fact]
        public void SecureStorageKeepsValuesAcrossStarts()
        {
            Start();
            Call("setSecureStorage", "token", "t-1");
            Call("setSecureStorage", "pin", "1234");
            // The stored file must not hold the value as plain text.
            Assert.DoesNotContain("t-1", File.ReadAllText(Path.Combine(DataDir, "data/data/com.cylarex.droid/shared_prefs/secure_storage.json")));
            Start(null, DataDir);
            Assert.Equal("t-1", (string)Result("getSecureStorage", "token"));
            Call("removeSecureStorage", "token");
            AssertJson("[null,'1234']", new JArray(Result("getSecureStorage", "token"), Result("getSecureStorage", "pin")));
            Call("removeAllSecureStorage");
            AssertJson("null", Result("getSecureStorage", "pin"));
        }

        [Fact]
        public void TwPayParsesTemplatesIntoNestedRecords()
        {
            Start();
            // The input is read as two-digit tag, two-digit length and value: 000201 is tag 00
            // with value 01, and 2621 opens 21 characters, 0005TWQRP and 0108ABCD1234, which
            // become records under parent 26. Each template's children follow it, so eight
            // top-level records, two under 26 and one under 62 make 11, with 26/01 at index 4.
            var parsed = JObject.Parse((string)Result("twPay", "00020101021226210005TWQRP0108ABCD12345303901540510.005802TW62100106INV0016304ABCD"));
            var records = (JArray)parsed["parse_result"];
            Assert.Equal(11, records.Count);
            AssertJson("{'parentTagID':'26','tagID':'01','length':8,'value':'ABCD1234'}", records[4]);
            AssertJson("{'parentTagID':'','tagID':'54','length':5,'value':'10.00'}", records[6]);
            AssertJson("{'parentTagID':'62','tagID':'01','length':6,'value':'INV001'}", records[9]);
            Assert.Equal("{\"parse_result\":[]}", (string)Result("twPay", ""));
        }
    }
}
