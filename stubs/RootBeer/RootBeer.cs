// Stand-in for RootBeer: rooted when Build.Tags holds test-keys or an su binary is in the usual system folders of the phone's storage.
using System.IO;
using System.Linq;
using Stubs;

namespace Com.Scottyab.Rootbeer
{
    public class RootBeer : Java.Lang.Object
    {
        static readonly string[] SuPaths = { "data/local", "data/local/bin", "data/local/xbin", "sbin", "su/bin", "system/bin", "system/bin/failsafe", "system/sd/xbin", "system/usr/we-need-root", "system/xbin" };

        public RootBeer(Android.Content.Context context) { }

        public bool IsRootedWithoutBusyBoxCheck => Android.OS.Build.Tags.Contains("test-keys") || SuPaths.Any(p => File.Exists(Path.Combine(Phone.DataDir, p, "su")));
    }
}
