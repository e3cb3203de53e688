// Stand-in for ZXing.Net.Mobile (+ .Forms): the phone's camera sees the device profile's "camera" image, decoded with ZXing.Net.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Stubs;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// The page is empty here, while the ZXing.Net.Mobile.Forms page hosts a live scanner view and
    /// raises OnScanResult.
    /// </summary>
    public class ZXingScannerPage : Xamarin.Forms.ContentPage { }
}

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool? TryHarder { get; set; }
        public bool? AutoRotate { get; set; }
        public bool? UseFrontCameraIfAvailable { get; set; }
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
    }

    public class MobileBarcodeScanner
    {
        TaskCompletionSource<Result> scan;
        Android.Views.ViewGroup screen;

        /// <summary>
        /// TopText and BottomText are never shown here, while the library prints them on its
        /// default overlay.
        /// </summary>
        public string TopText { get; set; }
        public string BottomText { get; set; }
        public string CancelButtonText { get; set; }
        public string FlashButtonText { get; set; }
        public string CameraUnsupportedMessage { get; set; }
        public bool UseCustomOverlay { get; set; }
        public Android.Views.View CustomOverlay { get; set; }

        public Task<Result> Scan(MobileBarcodeScanningOptions options) => Scan(Android.App.Activity.Resumed, options);

        public Task<Result> Scan(Android.Content.Context context, MobileBarcodeScanningOptions options)
        {
            scan = new TaskCompletionSource<Result>();
            screen = (Android.Views.ViewGroup)((Android.App.Activity)context).ContentView;
            if (UseCustomOverlay) screen.AddView(CustomOverlay);
            Phone.Print("window", "scanner opened");
            var resolutions = Phone.Get("cameraResolutions", new[] { "1920x1080", "1280x720", "640x480" })
                .Select(r => new CameraResolution { Width = int.Parse(r.Split('x')[0]), Height = int.Parse(r.Split('x')[1]) }).ToList();
            var resolution = options.CameraResolutionSelector?.Invoke(resolutions) ?? resolutions[0];
            // One decode of the profile image is queued. If it finds nothing, the task stays open
            // until Cancel, whereas the library keeps analysing camera frames.
            Phone.Post(() =>
            {
                var result = Decode(Phone.ProfileFile("camera"), resolution, options);
                if (result != null) Finish(result);
            });
            return scan.Task;
        }

        public void Cancel() => Finish(null);

        void Finish(Result result)
        {
            if (scan.Task.IsCompleted) return;
            if (UseCustomOverlay) screen.RemoveView(CustomOverlay);
            Phone.Print("window", "scanner closed");
            scan.SetResult(result);
        }

        static Result Decode(string image, CameraResolution resolution, MobileBarcodeScanningOptions options)
        {
            if (image == null) return null;
            using var original = SKBitmap.Decode(image);
            double scale = Math.Min(1, Math.Min((double)Math.Max(resolution.Width, resolution.Height) / Math.Max(original.Width, original.Height),
                (double)Math.Min(resolution.Width, resolution.Height) / Math.Min(original.Width, original.Height)));
            using var frame = original.Resize(new SKImageInfo((int)(original.Width * scale), (int)(original.Height * scale), SKColorType.Bgra8888), SKFilterQuality.Medium);
            var reader = new BarcodeReaderGeneric { AutoRotate = options.AutoRotate ?? false };
            reader.Options.TryHarder = options.TryHarder ?? false;
            reader.Options.PossibleFormats = options.PossibleFormats;
            return reader.Decode(new RGBLuminanceSource(frame.Bytes, frame.Width, frame.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
        }
    }
}
