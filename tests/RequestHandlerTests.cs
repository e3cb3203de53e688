/*
 * Checks calls the request handler answers itself: key setup and encryption, fingerprint, device
 * and profile values, links, alerts, the in-app browser, image decoding and the ready event. The
 * crypto test wraps its own key with PublicKey and decrypts the app's output with IV.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;
using Xamarin.Forms;
using Xunit;

namespace CYLAREX.Tests
{
    public class RequestHandlerTests : AppTest
    {
        const string PublicKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA9HFmS4XReLA9z3WxhN72u3WO4a0wZxMZa1qwlRAHW/X++1sTmhZ0qHY2d1U+ozAB5befrWY2fbyHjX7ooiPDBj7KsM4pWkNHHY1q3C9IEU3zXtOGrQXWksBZlE6KdJPwg3w3f51/YHM4Ks9FOvFfY6iZ3Ma2S+wFK5cQ38L6SqTuZoHA5STHlursbN9fAZPs6cDbRbebADPe8Ys+tX71csihvCPj7rN9EfCGpxGQkOsIk2S7uzSWV3VMBoEn0N2rQVeF2QW2mqcOcaGC0U4fk9Ozr3EDCTYjDEoImVBBqL7f4xVeguNBZG14ytaAb/8Bm85qDfzRkU1tyQ1874QyKwIDAQAB";
        static readonly byte[] IV = Convert.FromBase64String("wLo4pxclFaJZNKEQRSrzbA==");

        [Fact]
        public void KeyIsInitialisedAndDataRoundTrips()
        {
            Start();
            // Decrypt with an unknown method fails as an invalid method even before a key is set,
            // while aes encrypt without a key fails on the missing key.
            AssertJson("{'Status':'error','Result':'Key is not available'}", Call("encrypt", "aes", "x"));
            AssertJson("{'Status':'error','Result':'Invalid method'}", Call("decrypt", "des", "AAAA"));
            Assert.Equal("error", (string)Call("initKey", "AAAA")["Status"]);

            using var rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKey), out _);
            var key = RandomNumberGenerator.GetBytes(32);
            // A random 32-byte key wrapped with RSA OAEP SHA-1 is accepted as the aes key; an
            // unwrapped value is refused.
            Assert.Equal("success", (string)Call("initKey", Convert.ToBase64String(rsa.Encrypt(key, RSAEncryptionPadding.OaepSHA1)))["Status"]);
            var cipher = (string)Result("encrypt", "aes", "秘密 data");
            using var aes = Aes.Create();
            aes.Key = key;
            // The cipher is base64 AES-CBC, with DecryptCbc's default padding, over the UTF-8
            // bytes; the Chinese text checks multibyte input.
            Assert.Equal("秘密 data", Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(cipher), IV)));
            Assert.Equal("秘密 data", (string)Result("decrypt", "aes", cipher));
            Assert.Equal("hello", (string)Result("decrypt", "rsa", (string)Result("encrypt", "rsa", "hello")));
        }

        [Fact]
        public void FingerprintIsAskedFromTheSensor()
        {
            Start();
            Assert.Equal("available", (string)Result("getFingerprintAvailability"));
            AssertJson("{'Authenticated':true,'Status':'succeeded','ErrorMessage':null}", JToken.Parse((string)Result("requestAuthWithFingerptint", "pay")));
            Assert.Contains("alert: 生物辨識: pay [取消]", Lines);

            Start(p => p["fingerprint"]["availability"] = "NoFingerprint");
            // The profile's availability name comes back with its first letter lowered.
            Assert.Equal("noFingerprint", (string)Result("getFingerprintAvailability"));
            Assert.Equal("notAvailable", (string)JObject.Parse((string)Result("requestAuthWithFingerptint", "pay"))["Status"]);
        }

        [Fact]
        public void CallsTheHandlerAnswersItself()
        {
            Start();
            AssertJson("{'Platform':'Android','Version':'13','Model':'Pixel 7','Idiom':'Phone'}", JToken.Parse((string)Result("getDeviceInfo")));
            // setProfileImage answers nothing, so Call returns null, yet the value is kept for
            // getProfileImage.
            Assert.Null(Call("setProfileImage", "data:image/png;base64,AAAA"));
            Assert.Equal("data:image/png;base64,AAAA", (string)Result("getProfileImage"));
            Assert.Equal("", (string)Result("getSchemeUrl"));
            Assert.False((bool)Result("isDevelopmentMode"));

            Call("openUri", "https://example.test/help");
            Assert.Contains("intent: android.intent.action.VIEW https://example.test/help", Lines);
            Call("displayAlert", "Title", "Message", "OK");
            Assert.Single(Lines, "alert: Title: Message [OK]");
            Call("inAppBroeser", "https://example.test/terms", "Terms");
            // The browser page is pushed with the second argument as title before the URL loads.
            Assert.Equal(new[] { "page: pushed InAppBrowserPage \"Terms\"", "window: load https://example.test/terms" }, Lines.TakeLast(2));
        }

        [Fact]
        public void DecodeReadsTheCodeInAnImage()
        {
            Start();
            // The cast to the Android picker reaches GetBinaryBitmap, which turns an image stream
            // into input for Decode; an image without a code decodes to null.
            var picker = (Droid.ImagePicker_Android)DependencyService.Get<IImagePicker>();
            Assert.Equal("CYLAREX-CAMERA-QR", WebViewRequestHandler.Instance.Decode(picker.GetBinaryBitmap(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "camera.png")))).Text);
            Assert.Null(WebViewRequestHandler.Instance.Decode(picker.GetBinaryBitmap(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "blank.png")))));

            Start(p => p.Remove("gallery"));
            Task<ZXing.BinaryBitmap> cancelled = null;
            // Phone.Post queues the start and RunPending runs it, so cancelled is set before
            // Result is read; with no gallery in the profile the task gives null.
            Phone.Post(() => cancelled = picker.ScanAsyncGallery());
            Phone.RunPending();
            Assert.Null(cancelled.Result);
        }

        [Fact]
        public void BridgeReadyAnswersDeviceReadyAndConnectivity()
        {
            Start(p => p["connected"] = false);
            Command("event nativeBridgeReady");
            Assert.Equal(1, Sent("deviceReady"));
            // With connected false in the profile, the ready event brings one deviceReady and a
            // connectivityChange carrying false.
            Assert.Contains("js: NativeBridge.onEvent({\"Name\":\"connectivityChange\",\"Result\":false})", Lines);
        }
    }
}
