/*
 * Bridges a JavaScript page in a FormsWebView to native device, security, crypto, biometric,
 * image, storage and health features. Init subscribes to the view's call and event streams: each
 * inbound call is parsed into a name, a call id and an argument list, dispatched in one switch,
 * and usually answered with a status string and a result under the same call id. Platform services
 * are resolved lazily through DependencyService and cached. An RSA key built from an embedded blob
 * unwraps an AES key sent by the page, and both keys then serve the encrypt and decrypt calls. The
 * page must raise "nativeBridgeReady" before pending scheme URLs are announced to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using PCLCrypto;
using Plugin.DeviceInfo;
using Xam.Plugin.Abstractions;
using Xam.Plugin.Abstractions.DTO;
using Plugin.Connectivity;
using Newtonsoft.Json;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace CYLAREX
{
    /// <summary>
    /// Init must run before any call, event or response method, because every one of them goes
    /// through _WebView, which stays null until then.
    /// </summary>
    public class WebViewRequestHandler
    {
        /// <summary>
        /// Set by the constructor, so it refers to whichever handler was constructed last, whether
        /// or not Init has run on it.
        /// </summary>
        public static WebViewRequestHandler Instance;

        protected FormsWebView _WebView;
        protected IBrightness _BrightnessManager;
        protected IDeviceHelper _DeviceHelper;

        private ZXing.Net.Mobile.Forms.ZXingScannerPage scanPage;

        /// <summary>
        /// Each lazy property below follows one pattern: the service is resolved on first read and
        /// cached in its backing field, and a null result is not cached, so the lookup repeats on
        /// the next read.
        /// </summary>
        private IImagePicker __ImagePicker;
        protected IImagePicker _ImagePicker
        {
            get
            {
                if (__ImagePicker == null)
                {
                    __ImagePicker = DependencyService.Get<IImagePicker>();
                }
                return __ImagePicker;
            }
        }

        private ILineHelper __LineHelper;
        protected ILineHelper _LineHelper
        {
            get
            {
                if (__LineHelper == null)
                {
                    __LineHelper = DependencyService.Get<ILineHelper>();
                }
                return __LineHelper;
            }
        }

        private IRootChecker __RootChecker;
        protected IRootChecker _RootChecker
        {
            get
            {
                if (__RootChecker == null)
                {
                    __RootChecker = DependencyService.Get<IRootChecker>();
                }
                return __RootChecker;
            }
        }


        private ISecurityHelper __ISecurityHelper;
        protected ISecurityHelper _ISecurityHelper
        {
            get
            {
                if (__ISecurityHelper == null)
                {
                    __ISecurityHelper = DependencyService.Get<ISecurityHelper>();
                }
                return __ISecurityHelper;
            }
        }

        private ISecureStorage __ISecureStorage;
        protected ISecureStorage _ISecureStorage
        {
            get
            {
                if (__ISecureStorage == null)
                {
                    __ISecureStorage = DependencyService.Get<ISecureStorage>();
                }
                return __ISecureStorage;
            }
        }

        /// <summary>
        /// Holds a string set by "setProfileImage" and returned by "getProfileImage"; it lives only
        /// in memory and starts empty.
        /// </summary>
        string _profileImage = "";

        /// <summary>
        /// Fixed initialization vector shared by every AES encrypt and decrypt call, so the page
        /// must use the same vector for data it exchanges through the "aes" method.
        /// </summary>
        byte[] _iv = WinRTCrypto.CryptographicBuffer.DecodeFromBase64String("wLo4pxclFaJZNKEQRSrzbA==");
        ICryptographicKey __RKey;
        /// <summary>
        /// Imports the embedded PKCS#1 private key blob on first use for RSA with OAEP and SHA-1,
        /// then caches it; it serves RSA encryption, RSA decryption and the unwrapping of the AES
        /// key in initAesKey.
        /// </summary>
        protected ICryptographicKey _RKey
        {
            get
            {
                if (__RKey == null)
                {
                    byte[] RKeyBin = WinRTCrypto.CryptographicBuffer.DecodeFromBase64String("MIIEogIBAAKCAQEA9HFmS4XReLA9z3WxhN72u3WO4a0wZxMZa1qwlRAHW/X++1sTmhZ0qHY2d1U+ozAB7tyoiTP4xipUpB1lktJGGz7LzC4uXkBXQM1h2L0OHZ7yEqUUeMSFnyNJqP7UwOFwf7w5p13/ANK2Pd7SEwDqD6yW9Pg5M+lNC5gT81L7JeLuOsPD3QXFnhobaS2sQEUa9bDuYykiXFGn0Mz+hL44whfloMRb3jT1CeLUyhNSnAyJs5C0qsTSU3LOSzGo0I8fZNyV5ZF1nmaJpmTY0O7hz8Ril2XBJMYjGVyLcCJEjT6o1kVsjkHNIL12kzkYh/1Vx42lYwuSkO4ctF3114BgMsAKAAVBZqMXEJj0GF8tatf8H+n0NnR1eIQpmP1SpDhEYlZBxz+Sesat0pxrBGhSEtOjDNUlDKEfWfVrdW48QZq3jYbmTQAqULKJ5xDhUM4ETIicP3TmuxGj4ap57HQ7LO9PrP4OP4qO8uMpmb/3/K92m0N9icucdxSb9YA5Om5EDeQJ1ONSxJaRLbifROGVWYOU2ZPJTQ2xkksfjHKR4JBiavTOzUN9HHURcyayRJhw6gumvNn0JYKbfJGVmbfDG06ldVkVQIqHmfdFUdSUSsY/JdTWUCurJO/TOsVZA6lP4zLFpwqfD6lyseOpXglWO9JZWqVhIcu/D27+HNabihtVUGT3woOCAdgWmBFI/Xd4yc0CZhydKRrkUXlxLu8a7QZ60GAt6AeYP6nK+yZbudFiKuI+rUR23uyQXeKatjCYAO+vhbLkYmzXL+F5udvooO89ohqK7lPssDuaTk7FN+C2Js6Sj1EflLgdQa7oAbVRCB7hCweX7HY/niFRK7I6Unf8ll74v+DrrZuknqiMkRBE79q7M2zi2RgKYkKp+21sKORSkfrPJCvLk+dYubVzehHzc6XnVZZhwk6L7fmQukrloX+Vmw6bzXk+49r0lisgR6eYb8fAFkmiPIj5ox4PxABnSsKsAZ60XyxVIjVkp3BesQnNvaLTlETx8e5Flt5Y0sm19GRUsig8g9w1gvgwOECKaDOIlgoVkGIELDxoin7zrHRt0jlItoSVEuqNq5BUBC5o1FFA/Mb2zwWsVGwefQ+tUgwBkL5vCR/0K+Jdcl6CLePamfUrfsOUviCHginEItSO8Nbd+psqkb1N515+r0OW1v+AbIefFEPOQVfJnSImOJaq+LhaFm0UJ7CDTasXvcHDVJHNbZRVTziBE2qj3RcabiDhCrP8ah8usfyVmoAtPD8Aotohc69jWJHTNk0Xyu7wNHcGtq39F5e/RsBaQW1AIMMu45WkGmE8SFu/goRdbA2RdnyjhHFA5YT/QkwYxENQEvqCaDN6oelh61HcZ/sMV2exySjdpzlfolZSIl6ZqtK3np1FHqVVsCYuRbP28NKK1VnYJkKis2NpJoFKbLbVLESPCn5Xu6kveMdHcNUySR+CtJwqZF7uFbHK51LXA6f0gNk/t7p9eD6uIIOTsD1NJcQskAqWYhD4x8mPVeIyLSGhhUq2jRwjpatXnBQI1TMuooNm9FCMAYn6LkSIXcujhRML353NwK1=");
                    var asym = WinRTCrypto.AsymmetricKeyAlgorithmProvider.OpenAlgorithm(AsymmetricAlgorithm.RsaOaepSha1);
                    __RKey = asym.ImportKeyPair(RKeyBin, CryptographicPrivateKeyBlobType.Pkcs1RsaPrivateKey);
                }
                return __RKey;
            }
        }

        /// <summary>
        /// AES key created by initAesKey; it stays null until a successful "initKey" call, and
        /// every "aes" operation throws "Key is not available" while it is null.
        /// </summary>
        ICryptographicKey _AKey;


        private IHealthHelper __IHealthHelper;

        protected IHealthHelper _IHealthHelper
        {
            get
            {
                if (__IHealthHelper == null)
                {
                    __IHealthHelper = DependencyService.Get<IHealthHelper>();
                }
                return __IHealthHelper;
            }
        }

        /// <summary>
        /// Becomes true once the page raises "nativeBridgeReady" and never returns to false; it
        /// decides whether OpenSechemeURL notifies the page at once.
        /// </summary>
        bool isReady;

        public WebViewRequestHandler()
        {
            Instance = this;
        }

        /// <summary>
        /// Hooks both inbound streams and resolves the brightness and device services eagerly,
        /// unlike the lazily resolved services above; calling it twice on the same view would
        /// attach the handlers twice.
        /// </summary>
        public void Init(FormsWebView webView)
        {
            _WebView = webView;
            _WebView.OnJavascriptEvent += OnWebViewEvent;
            _WebView.OnJavascriptCall += OnWebViewCall;
            _BrightnessManager = DependencyService.Get<IBrightness>();
            _DeviceHelper = DependencyService.Get<IDeviceHelper>();
        }

        public void SendEvent(string name, object result = null)
        {
            _WebView.SendEvent(new JavaScriptEventContext(name, result));
        }

        public void SendResponse(string status, string callId, object result)
        {
            _WebView.SendResponse(callId, new JavaScriptCallResponse(status, result));
        }

        /// <summary>
        /// Single slot for the most recent scheme URL; a new URL overwrites an unread one, and
        /// "getSchemeUrl" empties it after reading.
        /// </summary>
        string schemeURL = "";

        /// <summary>
        /// The URL is stored in both branches. Only when the bridge is ready does the page get a
        /// "pendingOpenSechemeURL" event telling it to fetch the URL; before that, the URL waits in
        /// the slot, and the ready handler does not announce it, so the page has to ask with
        /// "getSchemeUrl" itself.
        /// </summary>
        public void OpenSechemeURL(string url)
        {
            if (isReady)
            {
                schemeURL = url;
                _WebView.SendEvent(new JavaScriptEventContext("pendingOpenSechemeURL"));
            }
            else
            {
                schemeURL = url;
            }
        }

        /// <summary>
        /// Dispatches one call from the page by name. Payload is cast to IList, so args is null
        /// when the payload is not a list, and cases that index args rely on the page sending
        /// enough elements. Names with no case are ignored without a response. Several cases, such
        /// as "openUri", "displayAlert", "setScreenBrightness" and the screenshot and close cases,
        /// never send a response, so the page cannot await a result for them.
        /// </summary>
        async void OnWebViewCall(Xam.Plugin.Abstractions.Events.Inbound.JavaScriptCallDelegate e)
        {
            JavaScriptCallContext context = JsonConvert.DeserializeObject<JavaScriptCallContext>(e.Data);
            IList args = context.Payload as IList;
            switch (context.Name)
            {
                case "openUri":
                    Device.OpenUri(new Uri(args[0].ToString()));
                    break;
                case "getSchemeUrl":
                    // Read and clear make the URL one-shot: a second call gets an empty string
                    // until OpenSechemeURL stores another.
                    string welcomeUrl = schemeURL;
                    schemeURL = "";
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", welcomeUrl));
                    break;
                case "inAppBroeser":
                    await Application.Current.MainPage.Navigation.PushAsync(new InAppBrowserPage(args[0].ToString(), args[1].ToString()));
                    break;
                case "openSetting":
                    // On other platforms this call does nothing and sends no response.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        _DeviceHelper.OpenSetting();
                    }
                    break;
                case "displayAlert":
                    Application.Current.MainPage.DisplayAlert(args[0].ToString(), args[1].ToString(), args[2].ToString());
                    break;
                case "pickImage":
                    // A returned stream is copied into memory and sent as a base64 data URL; a
                    // null stream is answered with "success" and no result, so the page has to
                    // check for an empty result.
                    var imageStream = await _ImagePicker.GetImageStreamAsync(args[0].ToString());
                    if (imageStream != null)
                    {

                        using (MemoryStream ms = new MemoryStream())
                        {
                            imageStream.CopyTo(ms);
                            imageStream.Dispose();
                            // The "image/png" prefix is fixed and does not depend on the actual
                            // format of the picked bytes.
                            var dataUrl = String.Format("data:image/png;base64,{0}", Convert.ToBase64String(ms.ToArray()));
                            _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", dataUrl));
                        }
                    }
                    else
                    {
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success"));
                    }
                    break;
                case "getProfileImage":
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", _profileImage));
                    break;
                case "setProfileImage":
                    _profileImage = args[0].ToString();
                    break;
                case "setScreenBrightness":
                    // The first argument is parsed as a float and handed straight to the
                    // brightness service without range checks; a string that does not parse throws
                    // inside this async void method before anything is set.
                    var brightness = float.Parse(args[0].ToString());
                    _BrightnessManager.SetBrightness(brightness);
                    break;
                case "getScreenBrightness":
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", _BrightnessManager.GetBrightness()));
                    break;
                case "sendLineMessage":
                    // The helper's boolean becomes the status itself, "success" or "error", and no
                    // result value is attached.
                    var isLineSendSuccess = _LineHelper.SendMessage(args[0].ToString());
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse(isLineSendSuccess ? "success" : "error"));
                    break;
                case "sendMessage":
                    var isSendSuccess = _DeviceHelper.SendMessage(args[0].ToString());
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse(isSendSuccess ? "success" : "error"));
                    break;
                case "initKey":
                    // The argument is the base64 RSA ciphertext of the raw AES key bytes; on
                    // failure the previous AES key, if any, stays in place.
                    var isSuccess = initAesKey(args[0].ToString());
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse(isSuccess ? "success" : "error"));
                    break;
                case "getFingerprintAvailability":
                    var fingerprintAvailability = await getFingerprintAvailabilityAsync();
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", fingerprintAvailability));
                    break;
                case "requestAuthWithFingerptint":
                    // The second parameter is the fallback button title, and the whole result
                    // object is returned to the page as a JSON string.
                    var authResult = await requestAuthWithFingerptintAsync(args[0].ToString(), "請使用密碼");
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", JsonConvert.SerializeObject(authResult)));
                    break;
                case "encrypt":
                    try
                    {
                        // args[0] selects "rsa" or "aes", and args[1] is plain text that is UTF-8
                        // encoded before encryption; the base64 ciphertext comes back as the
                        // result, and any thrown message goes back with "error".
                        var enc = encrypt(args[0].ToString(), System.Text.Encoding.UTF8.GetBytes(args[1].ToString()));
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", enc));
                    }
                    catch (Exception e1)
                    {
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("error", e1.Message));
                    }
                    break;
                case "decrypt":
                    try
                    {
                        // Mirror of "encrypt": args[1] must be base64 ciphertext, and the
                        // decrypted bytes are returned as a UTF-8 string.
                        var dec = decrypt(args[0].ToString(), WinRTCrypto.CryptographicBuffer.DecodeFromBase64String(args[1].ToString()));
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", dec));
                    }
                    catch (Exception e1)
                    {
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("error", e1.Message));
                    }
                    break;
                case "isRooted":
                    // Android asks the root checker and iOS asks the device helper; any other
                    // platform reports false.
                    bool isRooted = false;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        isRooted = _RootChecker.IsRooted();
                    }
                    else if (Device.RuntimePlatform == Device.iOS)
                    {
                        isRooted = _DeviceHelper.CheckIOSRooted();
                    }
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", isRooted));
                    break;
                case "isAppSignatureValid":
                    // Starts as true, so every non-Android platform reports a valid signature
                    // without checking.
                    bool isAppSignatureValid = true;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        isAppSignatureValid = _ISecurityHelper.IsAppSignatureValid();
                    }
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", isAppSignatureValid));
                    break;
                case "isRunOnEmulator":
                    // The emulator and USB debugging checks run only on Android; other platforms
                    // always report false.
                    bool isRunOnEmulator = false;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        isRunOnEmulator = _ISecurityHelper.IsRunOnEmulator();
                    }
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", isRunOnEmulator));
                    break;
                case "isUSBdebugging":
                    bool isUSBdebugging = false;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        isUSBdebugging = _ISecurityHelper.IsUSBdebugging();
                    }
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", isUSBdebugging));
                    break;
                case "getDeviceId":
                    var deviceId = _DeviceHelper.GetDeviceId();
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", deviceId));
                    break;
                case "getPermission":
                    // Android asks the helper to grant the named permission; other platforms
                    // report false here, while "checkPermission" below reports true for them.
                    bool isGranted = false;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        isGranted = _DeviceHelper.GetPermission(args[0].ToString());
                    }
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", isGranted));
                    break;
                case "checkPermission":
                    bool hasPermission = false;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        hasPermission = _DeviceHelper.CheckPermission(args[0].ToString());
                    }else
                    {
                        hasPermission = true;
                    }

                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", hasPermission));
                    break;
                case "getDeviceSerial":
                    // Non-Android platforms get an empty serial, and "getDeviceSdk" below gives
                    // them 0.
                    string deviceSerial = "";
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        deviceSerial = _DeviceHelper.GetDeviceSerial();
                    }
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", deviceSerial));
                    break;
                case "getDeviceSdk":
                    int sdk = 0;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        sdk = _DeviceHelper.GetDeviceSdk();
                    }
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", sdk));
                    break;
                case "getDeviceInfo":
                    var ci = CrossDeviceInfo.Current;
                    // Filled from the cross-platform device info plugin; on iOS the model is
                    // replaced by the helper's value unless that value is null.
                    var deviceInfo = new DeviceInfo
                    {
                        Platform = ci.Platform.ToString(),
                        Version = ci.Version,
                        Model = ci.Model,
                        Idiom = ci.Idiom.ToString()
                    };
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        var deviceModel = _DeviceHelper.GetDeviceModel();
                        if (deviceModel != null)
                        {
                            deviceInfo.Model = deviceModel;
                        }
                    }
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", JsonConvert.SerializeObject(deviceInfo)));
                    break;
                case "getAppVersion":
                    var version = _DeviceHelper.GetAppVersion();
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", version));
                    break;
                case "getAppBuildNumber":
                    var buildNumber = _DeviceHelper.GetAppBuildNumber();
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", buildNumber));
                    break;
                case "getAppBuildHash":
                    var buildHash = _DeviceHelper.GetAppBuildHash();
                    // Only on iOS is the hash re-encoded: its UTF-8 bytes are turned into base64,
                    // so "abc" would become "YWJj". A null hash makes GetBytes throw, and that is
                    // answered with "error"; other platforms return the helper's value unchanged.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        try
                        {
                            buildHash = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(buildHash));
                            _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", buildHash));
                        }
                        catch (Exception e1)
                        {
                            _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("error", e1.Message));
                        }
                    }
                    else
                    {
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", buildHash));
                    }
                    break;
                case "getFcmToken":
                    var token = _DeviceHelper.GetFcmToken();
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", token));
                    break;
                case "getPendingPushNotification":
                    // bool.Parse accepts "true" or "false" in any letter case and throws on
                    // anything else; the notification is read before clearing, so a cleared one is
                    // still returned on this call.
                    var needClear = bool.Parse(args[0].ToString());
                    var pn = _DeviceHelper.GetPendingPushNotification();
                    if (needClear)
                    {
                        _DeviceHelper.ClearPendingPushNotification();
                    }
                    // A missing notification is returned as a null result rather than serialized,
                    // so the page gets no JSON in that case.
                    object pnJson = null;
                    if (pn != null)
                    {
                        pnJson = JsonConvert.SerializeObject(pn);
                    }
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", pnJson));
                    break;
                case "enableScreenshot":
                    _DeviceHelper.EnableScreenshot();
                    break;
                case "disableScreenshot":
                    _DeviceHelper.DisableScreenshot();
                    break;
                case "closeApp":
                    _DeviceHelper.CloseApp();
                    break;
                case "isDevelopmentMode":
                    // Always answers false, whatever the build or device.
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", false));
                    break;
                case "scanBarcode":
                    // The call id is handed to the scanner page, and no response is sent from
                    // here.
                    await Application.Current.MainPage.Navigation.PushAsync(new ScannerPage(context.CallId));
                    break;
                case "twPay":
                    var info = _DeviceHelper.TWPay(args[0].ToString());
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", JsonConvert.SerializeObject(info)));
                    break;
                case "doPicture":
                    // args[0] goes to the picker unchanged, args[1] is base64 image data wrapped
                    // in a memory stream, and only the exact string "1" in args[2] turns the flag
                    // on.
                    Stream img = new MemoryStream(Convert.FromBase64String(args[1].ToString()));
                    if (args[2].ToString() == "1")
                    {
                        _ImagePicker.doPicture(args[0].ToString(), img, true);
                    }
                    else
                    {
                        _ImagePicker.doPicture(args[0].ToString(), img, false);
                    }
                    break;
                case "takePicture":
                    // Same handling as "pickImage", with the stream coming from the camera
                    // instead; a null stream is answered with "success" and no result.
                    var cameraImageStream = await _ImagePicker.GetImageWithCamera(args[0].ToString());
                    if (cameraImageStream != null)
                    {

                        using (MemoryStream ms = new MemoryStream())
                        {
                            cameraImageStream.CopyTo(ms);
                            cameraImageStream.Dispose();
                            var dataUrl = String.Format("data:image/png;base64,{0}", Convert.ToBase64String(ms.ToArray()));
                            _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", dataUrl));
                        }
                    }
                    else
                    {
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success"));
                    }
                    break;
                case "resizeImage":
                    // args[0] is base64 image data and args[1] and args[2] are parsed as integers
                    // and passed to the resize in that order; the resized bytes come back as a
                    // PNG-labelled data URL.
                    var imageData = Convert.FromBase64String(args[0].ToString());
                    var resizedImage = _ImagePicker.ResizeCustomImage(imageData, int.Parse(args[1].ToString()), int.Parse(args[2].ToString()));
                    var resizedDataUrl = String.Format("data:image/png;base64,{0}", Convert.ToBase64String(resizedImage));
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", resizedDataUrl));
                    break;
                case "setSecureStorage":
                    // Set and get report storage exceptions as "error" with the message, while the
                    // two remove cases below are not wrapped and always answer "success" if they
                    // return.
                    try
                    {
                        _ISecureStorage.SetValue(args[0].ToString(), args[1].ToString());
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success"));
                    }
                    catch (Exception e1)
                    {
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("error", e1.Message));
                    }
                    break;
                case "getSecureStorage":
                    try
                    {
                        var value = _ISecureStorage.GetValue(args[0].ToString());
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", value));
                    }
                    catch (Exception e1)
                    {
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("error", e1.Message));
                    }
                    break;
                case "removeSecureStorage":
                    _ISecureStorage.RemoveValue(args[0].ToString());
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success"));
                    break;
                case "removeAllSecureStorage":
                    _ISecureStorage.RemoveAll();
                    _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success"));
                    break;
                case "GetAuthority_Android":
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // When the first check grants access, a second check runs and its result
                        // is sent; when it does not, false is sent. Non-Android platforms get no
                        // response.
                        var hasAuthority = await _IHealthHelper.GetAuthority();
                        if (hasAuthority)
                        {
                            bool recheckedAuthority = await _IHealthHelper.GetAuthority();
                            _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", recheckedAuthority));
                            // This break leaves the switch, so the response further down is
                            // skipped once the rechecked result has been sent.
                            break;
                        }

                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", hasAuthority));
                    }
                    break;
                case "getHealthHelper_Android":
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // The step count read is awaited before HealthHelper() is called, so the
                        // returned info reflects the finished read; other platforms get no
                        // response.
                        await _IHealthHelper.ReadStepCount();
                        HealthInfo healthInfo = _IHealthHelper.HealthHelper();
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", JsonConvert.SerializeObject(healthInfo)));
                    }
                    break;
                case "GetAuthority_IOS":
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS a single authority check is sent as it is, with no recheck as on
                        // Android.
                        var isAuthorized = await _IHealthHelper.GetAuthority();
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", isAuthorized));
                    }
                    break;
                case "getHealthHelper_IOS":
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await _IHealthHelper.ReadStepCount();
                        HealthInfo healthInfo = _IHealthHelper.HealthHelper();
                        _WebView.SendResponse(context.CallId, new JavaScriptCallResponse("success", JsonConvert.SerializeObject(healthInfo)));
                    }
                    break;

            }
        }

        /// <summary>
        /// Only "nativeBridgeReady" is handled; it sets the ready flag and then sends "deviceReady"
        /// followed by the current connectivity state, so the page learns whether it is online
        /// right after startup. Any other event name is ignored.
        /// </summary>
        void OnWebViewEvent(Xam.Plugin.Abstractions.Events.Inbound.JavaScriptEventDelegate e)
        {
            var context = JsonConvert.DeserializeObject<JavaScriptEventContext>(e.Data);
            if (context.Name == "nativeBridgeReady")
            {
                isReady = true;
                _WebView.SendEvent(new JavaScriptEventContext("deviceReady"));
                _WebView.SendEvent(new JavaScriptEventContext("connectivityChange", CrossConnectivity.Current.IsConnected));
            }
        }

        /// <summary>
        /// Decodes a bitmap with a reader built fresh for each call from the optional format and
        /// hints; the reader's decode result is returned as it is.
        /// </summary>
        public ZXing.Result Decode(ZXing.BinaryBitmap file, ZXing.BarcodeFormat? format = null, KeyValuePair<ZXing.DecodeHintType, object>[] aditionalHints = null)
        {
            var reader = GetReader(format, aditionalHints);
            return reader.decode(file);
        }

        /// <summary>
        /// Builds the hint dictionary with Add, so passing a format together with a
        /// POSSIBLE_FORMATS entry in the additional hints, or repeating any key in them, throws
        /// ArgumentException.
        /// </summary>
        private ZXing.MultiFormatReader GetReader(ZXing.BarcodeFormat? format, KeyValuePair<ZXing.DecodeHintType, object>[] aditionalHints)
        {
            var reader = new ZXing.MultiFormatReader();

            var hints = new Dictionary<ZXing.DecodeHintType, object>();

            if (format != null)
            {
                hints.Add(ZXing.DecodeHintType.POSSIBLE_FORMATS, new List<ZXing.BarcodeFormat> { format.Value });
            }

            if (aditionalHints != null)
            {
                foreach (var pair in aditionalHints)
                {
                    hints.Add(pair.Key, pair.Value);
                }
            }

            reader.Hints = hints;
            return reader;
        }

        /// <summary>
        /// Opens the mobile scanner limited to QR and Code 39 symbols and wraps whatever Scan
        /// returns, null included, in a ScanResults object; the labels set on the scanner are the
        /// literal strings shown.
        /// </summary>
        private async Task<ScanResults> requestScanAsync()
        {
            var scanner = new ZXing.Mobile.MobileBarcodeScanner
            {
                BottomText = "123",
                CameraUnsupportedMessage = "456",
                CancelButtonText = "789",
                FlashButtonText = "012",
                TopText = "345"

            };
            var option = new ZXing.Mobile.MobileBarcodeScanningOptions()
            {
                PossibleFormats = new List<ZXing.BarcodeFormat>
                {
                    ZXing.BarcodeFormat.QR_CODE,
                    ZXing.BarcodeFormat.CODE_39
                }
            };
            var result = await scanner.Scan(option);
         return new ScanResults()
            {
                results = result
            };

            
        }

        
        /// <summary>
        /// Maps each availability value to a fixed lowercase string for the page, and any value
        /// without a case becomes "unknown".
        /// </summary>
        async Task<string> getFingerprintAvailabilityAsync()
        {
            var fingerprintAvailability = await CrossFingerprint.Current.GetAvailabilityAsync();
            switch (fingerprintAvailability)
            {
                case FingerprintAvailability.Available:
                    return "available";
                case FingerprintAvailability.Denied:
                    return "denied";
                case FingerprintAvailability.NoApi:
                    return "noApi";
                case FingerprintAvailability.NoFingerprint:
                    return "noFingerprint";
                case FingerprintAvailability.NoImplementation:
                    return "noImplementation";
                case FingerprintAvailability.NoPermission:
                    return "noPermission";
                case FingerprintAvailability.NoSensor:
                    return "noSensor";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Builds the biometric prompt with the given message and fallback title, with alternative
        /// authentication turned off and fixed title and cancel texts. The status is mapped to a
        /// lowercase string, and a status without a case leaves it empty; Authenticated and
        /// ErrorMessage are copied from the plugin result.
        /// </summary>
        async Task<FingerprintAuthResult> requestAuthWithFingerptintAsync(string msg, string fallBackTitle)
        {
            var request = new AuthenticationRequestConfiguration("生物辨識", msg)
            {
                AllowAlternativeAuthentication = false,
                FallbackTitle = fallBackTitle,
                CancelTitle = "取消"
            };
            var result = await CrossFingerprint.Current.AuthenticateAsync(request);
            var resultStatus = "";
            switch (result.Status)
            {
                case FingerprintAuthenticationResultStatus.Unknown:
                    resultStatus = "unknown"; break;
                case FingerprintAuthenticationResultStatus.Succeeded:
                    resultStatus = "succeeded"; break;
                case FingerprintAuthenticationResultStatus.FallbackRequested:
                    resultStatus = "fallbackRequested"; break;
                case FingerprintAuthenticationResultStatus.Failed:
                    resultStatus = "failed"; break;
                case FingerprintAuthenticationResultStatus.Canceled:
                    resultStatus = "canceled"; break;
                case FingerprintAuthenticationResultStatus.TooManyAttempts:
                    resultStatus = "tooManyAttempts"; break;
                case FingerprintAuthenticationResultStatus.UnknownError:
                    resultStatus = "unknownError"; break;
                case FingerprintAuthenticationResultStatus.NotAvailable:
                    resultStatus = "notAvailable"; break;
            }
            return new FingerprintAuthResult
            {
                Authenticated = result.Authenticated,
                Status = resultStatus,
                ErrorMessage = result.ErrorMessage
            };
        }


        /// <summary>
        /// Unwraps the AES key: base64 text is decoded, RSA-decrypted to raw bytes and turned into
        /// an AES-CBC key with PKCS#7 padding. Any exception along the way returns false, and
        /// because _AKey is assigned only at the end, a failure leaves the old key in place.
        /// </summary>
        bool initAesKey(string aesKeyCipherText)
        {
            try
            {
                var cipher = WinRTCrypto.CryptographicBuffer.DecodeFromBase64String(aesKeyCipherText);
                var aesKeyBin = decryptByte("rsa", cipher);
                var sym = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
                _AKey = sym.CreateSymmetricKey(aesKeyBin);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The method names are matched exactly and are case-sensitive. RSA uses the imported key
        /// pair with no IV, while AES uses the unwrapped key and the shared _iv; the ciphertext
        /// comes back as base64, and an unknown name throws "Invalid method".
        /// </summary>
        string encrypt(string method, byte[] data)
        {
            byte[] cipher;
            switch (method)
            {
                case "rsa":
                    cipher = WinRTCrypto.CryptographicEngine.Encrypt(_RKey, data);
                    break;
                case "aes":
                    if (_AKey == null)
                    {
                        throw new Exception("Key is not available");
                    }
                    cipher = WinRTCrypto.CryptographicEngine.Encrypt(_AKey, data, _iv);
                    break;
                default:
                    throw new Exception("Invalid method");
            }
            return Convert.ToBase64String(cipher);
        }

        /// <summary>
        /// The inverse of encrypt for the same method names, expecting raw ciphertext bytes and
        /// returning the plaintext as a UTF-8 string; key and method errors throw, and the caller
        /// turns them into "error" responses.
        /// </summary>
        string decrypt(string method, byte[] cipher)
        {
            byte[] data;
            switch (method)
            {
                case "rsa":
                    data = WinRTCrypto.CryptographicEngine.Decrypt(_RKey, cipher);
                    return System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                case "aes":
                    if (_AKey == null)
                    {
                        throw new Exception("Key is not available");
                    }
                    data = WinRTCrypto.CryptographicEngine.Decrypt(_AKey, cipher, _iv);
                    return System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                default:
                    throw new Exception("Invalid method");
            }
        }

        /// <summary>
        /// Same key and method rules as decrypt but returns raw bytes; initAesKey relies on it
        /// because key material must not pass through a UTF-8 string conversion.
        /// </summary>
        byte[] decryptByte(string method, byte[] cipher)
        {
            switch (method)
            {
                case "rsa":
                    return WinRTCrypto.CryptographicEngine.Decrypt(_RKey, cipher);
                case "aes":
                    if (_AKey == null)
                    {
                        throw new Exception("Key is not available");
                    }
                    return WinRTCrypto.CryptographicEngine.Decrypt(_AKey, cipher, _iv);
                default:
                    throw new Exception("Invalid method");
            }
        }
    }
}
