/*
 * Runs runtime integrity checks: whether the app is signed with an expected certificate, whether
 * it appears to run on an emulator, and whether USB debugging is on. Each check returns false when
 * it fails with an exception, and the emulator check returns whatever flags were set before the
 * exception.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Java.Security;
using CYLAREX.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(SecurityHelper_Android))]
namespace CYLAREX.Droid
{
    public class SecurityHelper_Android : ISecurityHelper
    {

        /// <summary>
        /// Compared with the Base64 form of a SHA-1 digest of a signing certificate.
        /// </summary>
        private const string SIGNATURE = "EofVWvgwfQvHO21bfa6tzLjMZsQ=";

        public SecurityHelper_Android()
        {
        }
        public bool IsAppSignatureValid()
        {
            try
            {
                var context = global::Xamarin.Forms.Forms.Context;
                var signatures = context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.Signatures).Signatures;
                // The app counts as valid as soon as any one of its signatures matches.
                for (var i = 0; i < signatures.Count; i++)
                {
                    var signature = signatures[i];
                    // Java's "SHA" algorithm name means SHA-1.
                    var digest = MessageDigest.GetInstance("SHA");
                    digest.Update(signature.ToByteArray());
                    // Base64Flags.Default appends a newline, so Trim is needed before comparing.
                    var base64 = Base64.EncodeToString(digest.Digest(), Base64Flags.Default).Trim();
                    if (System.String.Equals(base64, SIGNATURE))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (System.Exception e)
            {
                Log.Debug("EXCEPTION", e.Message);
                return false;
            }
        }

        public bool IsRunOnEmulator()
        {
            var isEmu = false;
            var isGen = false;
            var isNox = false;

            try
            {
                var fingerprint = Build.Fingerprint;

                isEmu = ( fingerprint.Contains("vsemu") || fingerprint.Contains("vbox") || fingerprint.Contains("generic"));
                // Because && binds tighter than ||, Brand and Device must both start with
                // "generic", while any other single test is enough on its own.
                isGen = (Build.Brand.StartsWith("generic", System.StringComparison.InvariantCulture) &&
                             Build.Device.StartsWith("generic", System.StringComparison.InvariantCulture) ||
                             Build.Fingerprint.StartsWith("generic", System.StringComparison.InvariantCulture) ||
                    Build.Fingerprint.StartsWith("unknown", System.StringComparison.InvariantCulture) ||
                    Build.Hardware.Contains("goldfish") ||
                    Build.Hardware.Contains("ranchu") ||
                    Build.Model.Contains("google_sdk") ||
                    Build.Model.Contains("Emulator") ||
                    Build.Model.Contains("Android SDK built for x86") ||
                    Build.Manufacturer.Contains("Genymotion") ||
                    Build.Manufacturer.Contains("VS Emulator") ||
                    Build.Product.Contains("emulator") ||
                    Build.Product.Contains("google_sdk") ||
                    Build.Product.Contains("sdk") ||
                    Build.Product.Contains("sdk_google") ||
                    Build.Product.Contains("sdk_x86") ||
                    Build.Product.Contains("simulator") || Build.Product.Contains("vbox86p"));
                // Looks for a shared-folder path that exists only in some emulator environments.
                isNox = ( new Java.IO.File("/mnt/windows/BstSharedFolder").Exists());

            }
            catch (System.Exception e)
            {
                // ignored
            }
           
            // If one of the checks throws, flags set before it still count.
            return isEmu || isGen || isNox;
        }

        public bool IsUSBdebugging()
        {
            bool adbEnabled = false;
            try
            {
                var context = global::Xamarin.Forms.Forms.Context;
                // Reads the adb setting with a default of 0, so a missing value means debugging is
                // off.
                if (Settings.Secure.GetInt(context.ContentResolver, Settings.Global.AdbEnabled, 0) == 1)
                {
                    adbEnabled = true;
                }
            }
            catch (System.Exception e)
            {
                // ignored
            }
            return adbEnabled;
        }
    }
}
