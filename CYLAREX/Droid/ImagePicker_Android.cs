/*
 * Supplies Android image and QR-code services: picking images from the gallery or camera, scanning
 * QR codes live or from a picked image, resizing and re-encoding bitmaps, and saving or sharing
 * pictures. Gallery and camera requests are started on MainActivity with a request code chosen
 * from the type string. The caller awaits a completion source stored on that activity, so a result
 * arrives only when that source is completed. Picked images for QR decoding go through
 * GetBinaryBitmap, which packs the pixels as RGB bytes for ZXing. ScanAsync drives a ZXing camera
 * scanner with a custom overlay and reports a gallery request back to the caller through a marker
 * string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Icu.Text;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.Content;
using Java.Util;
using CYLAREX;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;
[assembly: Xamarin.Forms.Dependency(typeof(CYLAREX.Droid.ImagePicker_Android))]
namespace CYLAREX.Droid
{
    public class ImagePicker_Android : IImagePicker
    {
        private static TaskCompletionSource<Stream> cameraImageCompletionSource;

        public const int RequestCamera = 1355;
        private string currentPhotoPath;

        public Task<Stream> GetImageStreamAsync(string type)
        {
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            var activity = (Xamarin.Forms.Forms.Context as MainActivity);
            // Any type other than the four listed cases uses the same request code as
            // "profileImage". The request code is what lets the activity tell these picks apart
            // when the result comes back.
            switch(type)
            {
                case "QRCODE":
                    activity.StartActivityForResult(
                        Intent.CreateChooser(intent, "Select Picture"), MainActivity.PickImageId_QRCODE);
                    break;
                case "RAW":
                    activity.StartActivityForResult(
                        Intent.CreateChooser(intent, "Select Picture"), MainActivity.PickImageId_RAW);
                    break;
                case "profileImage":
                    activity.StartActivityForResult(
                        Intent.CreateChooser(intent, "Select Picture"), MainActivity.PickImageId);
                    break;
                case "RESIZE":
                    activity.StartActivityForResult(
                        Intent.CreateChooser(intent, "Select Picture"), MainActivity.PickImageId_RESIZE);
                    break;
                default:
                    activity.StartActivityForResult(
                        Intent.CreateChooser(intent, "Select Picture"), MainActivity.PickImageId);
                    break;
            }
           


            // Each call replaces the activity's completion source, so only the latest request's
            // task can be completed through it.
            activity.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();
            return activity.PickImageTaskCompletionSource.Task;
        }

        /// <summary>
        /// Scales to exactly width by height after truncating both to int, so the aspect ratio is
        /// not kept: a 1000x500 image with 300, 300 comes back as a 300x300 PNG. The quality value
        /// 100 has no effect, because PNG is lossless.
        /// </summary>
        public static byte[] ResizeImage(byte[] imageData, float width, float height)  
        {  
            var bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // With filter set to false, the scaling skips bilinear filtering.
            var scaledBitmap = Bitmap.CreateScaledBitmap(bitmap, (int)width, (int)height, false);
            using (MemoryStream ms = new MemoryStream())
            {
                scaledBitmap.Compress(Bitmap.CompressFormat.Png, 100, ms);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Fits the longer side to max and scales the shorter side by the same ratio. For example,
        /// 800x600 with max 400 gives rate 0.75 and a 400x300 result, 600x800 gives 300x400, and a
        /// square gives 400x400.
        /// </summary>
        public static byte[] ResizeQRImage(byte[] imageData, float max)
        {
            var bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            int maxSide = (int)max;
            float OW = bitmap.Width;
            float OH = bitmap.Height;
            int rW = -1;
            int rH = -1;
            float rate = -1;

            // The three branches cover every pair of dimensions, so rW and rH never stay at -1.
            if (OH > OW)
            {
                rH = maxSide;
                rate = OW / OH;
                rW = (int)(rH * rate);
            }
            else if (OW > OH)
            {
                rW = maxSide;
                rate = OH / OW;
                rH = (int)(rW * rate);
            }
            else if (OH == OW)
            {
                rH = maxSide;
                rW = maxSide;
            }
            // The short side is truncated and can reach 0 for a very thin image: 4000x5 at max 400
            // gives 400x0, which CreateScaledBitmap rejects with an exception.
            var resizeQRImage = Bitmap.CreateScaledBitmap(bitmap, rW, rH, false);
            using (MemoryStream ms = new MemoryStream())
            {
                resizeQRImage.Compress(Bitmap.CompressFormat.Png, 100, ms);
                return ms.ToArray();
            }
            
        }


        /// <summary>
        /// If the stream cannot be decoded, the bitmap is null and reading its size throws.
        /// </summary>
        public BinaryBitmap GetBinaryBitmap(Stream img)
        {
            var bitmap = BitmapFactory.DecodeStream(img);
            return new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource( 
                         GetRgbBytes(bitmap), bitmap.Width, bitmap.Height)));
        }

        /// <summary>
        /// Walks row by row, left to right, writing three bytes per pixel in R, G, B order with
        /// alpha dropped. A 100x50 image gives 15000 bytes, which matches the width and height
        /// passed to RGBLuminanceSource.
        /// </summary>
        byte[] GetRgbBytes(Bitmap image)
        {
            List<byte> result = new List<byte>();
            for (int i = 0; i < image.Height; i++)
            {
                for (int j = 0; j < image.Width; j++)
                {
                    var color = new Color(image.GetPixel(j, i));
                    result.AddRange(new byte[] { color.R, color.G, color.B });
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns null instead of a bitmap when the picker completes without a stream.
        /// </summary>
        public async Task<BinaryBitmap> ScanAsyncGallery() 
        {
            Stream stream = await GetImageStreamAsync("QRCODE");
            if (stream == null)
            {
                return null;
            }
            return GetBinaryBitmap(stream);
        }

        public async Task<string> ScanAsync()
        {
            bool isOpenGallery = false;
            var scanner = new MobileBarcodeScanner();
            scanner.UseCustomOverlay = true;

            var options = new MobileBarcodeScanningOptions
            {
                TryHarder = true,
                AutoRotate = false,
                UseFrontCameraIfAvailable = false,
                CameraResolutionSelector = SelectLowestResolutionMatchingDisplayAspectRatio,
                PossibleFormats = new List<BarcodeFormat>
                        {
                             BarcodeFormat.QR_CODE
                        }
            };

            // The overlay is inflated with no parent so the scanner can attach it itself.
            var customOView = LayoutInflater.From(Android.App.Application.Context).Inflate(Resource.Layout.customOverlayView, null);
            var image = customOView.FindViewById<ImageView>(Resource.Id.line);
            var cancel = customOView.FindViewById<ImageView>(Resource.Id.close_iv);
            var gallery = customOView.FindViewById<ImageView>(Resource.Id.toolbar_item_photo_library);
            // Both icons end the scan through Cancel, which makes the awaited Scan return without
            // a result.
            cancel.Click += (s, e) => scanner.Cancel();
            // The flag is set before Cancel so that it is already true when ScanAsync resumes and
            // checks it.
            gallery.Click += (s,e) => { isOpenGallery = true; scanner.Cancel(); };
            scanner.CustomOverlay = customOView;
            // Moves the scan line down 240 dp over 2.5 s and then jumps back to the top. It
            // repeats until the scan ends.
            ObjectAnimator objectAnimator = ObjectAnimator.OfFloat(image, "Y", new float[]   
                            {0f, DpToPixels(240)});  
            objectAnimator.SetDuration(2500);  
            objectAnimator.RepeatCount = ValueAnimator.Infinite;  
            objectAnimator.SetInterpolator(new LinearInterpolator());  
            objectAnimator.RepeatMode=ValueAnimatorRepeatMode.Restart;  
            objectAnimator.Start(); 
                    
            // Scanning runs on the current activity and looks only for QR codes, with the camera
            // resolution chosen by SelectLowestResolutionMatchingDisplayAspectRatio.
            var result = await scanner.Scan(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, options);
            // Stops the infinitely repeating line animation once the scan has ended for any
            // reason.
            objectAnimator.Cancel();

            
            // A decoded result wins over the gallery flag; the flag matters only when the scan
            // returned nothing.
            if (result != null)
            {
                return result.Text;
            }

            if(isOpenGallery)
                return "@KTBOPENGALLERY@";

            return string.Empty;

        }

        /// <summary>
        /// Re-encodes any decodable image as PNG into a new MemoryStream. Compress leaves the
        /// stream's Position at its end, so a reader must rewind it first.
        /// </summary>
        public Stream RaiseImage(Stream stream)
        {
            var bitmap = BitmapFactory.DecodeStream(stream);
            MemoryStream streamSave = new MemoryStream();
            bitmap.Compress(Bitmap.CompressFormat.Png, 100, streamSave);
            return streamSave;
        }

        /// <summary>
        /// Truncates toward zero; at density 3.0, 240 dp becomes 720 px.
        /// </summary>
        private int DpToPixels(double dp)
        {
            return (int)(dp * Application.Context.Resources.DisplayMetrics.Density);
        }

        /// <summary>
        /// Compares the camera's width/height with the display's height/width, so a portrait
        /// 1080x1920 screen (ratio 1.777) matches a 1920x1080 camera mode. Among the matching modes
        /// it keeps the one whose Height is closest to the display height, not the lowest one.
        /// </summary>
        private CameraResolution SelectLowestResolutionMatchingDisplayAspectRatio(List<CameraResolution> availableResolutions)
        {
            CameraResolution result = null;
            const double aspectTolerance = 0.1;
            DisplayMetrics metrics = new DisplayMetrics();
            (Xamarin.Forms.Forms.Context as MainActivity).GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay.GetMetrics(metrics);
            var displayOrientationHeight = metrics.HeightPixels;
            var displayOrientationWidth = metrics.WidthPixels;

            //calculate display aspect ratio
            var targetRatio = (double)displayOrientationHeight / displayOrientationWidth;

            double minHeightDiff = Double.MaxValue;

            // With the 0.1 tolerance, a 1280x720 mode (ratio 1.777) passes for a 1.777 target,
            // while 1440x1080 (ratio 1.333) is dropped.
            var matchingResolutions = availableResolutions.Where(a => System.Math.Abs((double)a.Width / a.Height - targetRatio) < aspectTolerance);
            foreach (var resolution in matchingResolutions)
            {
                //match the resolution with with least then display screen height
                if (System.Math.Abs(resolution.Height - displayOrientationHeight) < minHeightDiff)
                {
                    // For a display height of 1920, candidate heights of 1080 and 720 give
                    // differences of 840 and 1200, so 1080 is kept. On a tie, the first mode found
                    // stays.
                    minHeightDiff = System.Math.Abs(resolution.Height - displayOrientationHeight);
                    result = resolution; //return the resolution
                }
            }
            // It is null when nothing matches, which leaves the choice to the scanner.
            return result;
        }

        /// <summary>
        /// Opens the same gallery request as ScanAsyncGallery but decodes right away and returns
        /// text. It returns an empty string when no stream arrives or no QR code is read.
        /// </summary>
        public async Task<string> DecodeImageAsync()
        {
            Stream stream = await GetImageStreamAsync("QRCODE");
            if(stream == null)
            {
                return "";
            }
            var mBarcodeReader = new MultiFormatReader();
            // The hints ask ZXing to search harder, not to assume the image holds only a bare
            // barcode, and to consider QR codes only.
            Dictionary<DecodeHintType, Object> tmpHints = new Dictionary<DecodeHintType, Object>
            {
                { DecodeHintType.PURE_BARCODE, "FALSE"},
                { DecodeHintType.TRY_HARDER, "TRUE"},
                { DecodeHintType.POSSIBLE_FORMATS, new List<BarcodeFormat>() {
                    // 欲掃描碼格式
                    BarcodeFormat.QR_CODE
                  } }
            };
            mBarcodeReader.Hints = tmpHints;
            // This decode call sits outside the try, so an exception thrown here reaches the
            // caller.
            var result = mBarcodeReader.decode(GetBinaryBitmap(stream));
            try
            {
                // A null result makes reading Text throw, and the catch turns that into a short
                // toast and an empty string.
                return result.Text;
            }
            catch
            {
                Toast.MakeText(Application.Context, "未偵測到QR-Code", ToastLength.Short).Show();
                return "";
            }
        }

        /// <summary>
        /// Writes the bytes unchanged under the public Pictures folder.
        /// </summary>
        public void SavePicture(string name, Stream data) 
        {
            String sdCardPath;
       
            // Saving happens only when external storage is mounted; otherwise the method returns
            // without writing or closing the stream.
            bool isSDCardExist = Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted); //判斷SD卡是否插入  
            sdCardPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath; //取得SD卡路徑

            if (isSDCardExist)
            {
                string imagePathname = System.IO.Path.Combine(sdCardPath, name);
                // The buffer is sized from data.Length, so the stream must support Length.
                // FileMode.Create replaces any file that already has the same name.
                byte[] ImageData = new byte[data.Length]; // 建立緩存數組    
                using (FileStream fs = new FileStream(imagePathname, FileMode.Create))
                {
                    using (data)
                    {
                        // The input stream is disposed here, so the caller must not use it
                        // afterwards.
                        data.Read(ImageData, 0, (int) data.Length);         
                    }
                    fs.Write(ImageData, 0, ImageData.Length);
                    fs.Close();
                }
            }
            

        }


        /// <summary>
        /// Saves or shares a picture. On API 29 and above it is inserted through MediaStore as a
        /// PNG under Pictures. Below that the raw bytes go to app cache/images when sharing, or to
        /// Pictures/VALNETIX when saving.
        /// </summary>
        public void doPicture(string name, Stream data, bool isShare)
        {
            Stream saveData;
            Java.IO.File files = null;

            Android.Net.Uri imageUri = null;
            // The whole input is buffered and the input stream is disposed. The raw bytes feed the
            // file writes below API 29, and the decoded bitmap feeds the MediaStore path.
            byte[] ImageData = new byte[data.Length]; // 建立緩存數組
            using (data)
            {
                data.Read(ImageData, 0, (int)data.Length);
            }
            var bitmap = BitmapFactory.DecodeByteArray(ImageData, 0, ImageData.Length);
            Context context = Xamarin.Forms.Forms.Context;

            // On API 29 and above, files stays null, so imageUri remains the MediaStore content
            // URI for the scan broadcast or the share intent.
            if(Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                ContentResolver resolver = context.ContentResolver;
                ContentValues values = new ContentValues();
                values.Put(MediaStore.Images.Media.InterfaceConsts.DisplayName, name);
                values.Put(MediaStore.Images.Media.InterfaceConsts.MimeType, "image/png");
                values.Put(MediaStore.Images.Media.InterfaceConsts.RelativePath, $"{Android.OS.Environment.DirectoryPictures}{Java.IO.File.Separator}");

                // The display name goes into the MediaStore entry, and the image is re-encoded as
                // PNG whatever format the input had.
                imageUri = resolver.Insert(MediaStore.Images.Media.ExternalContentUri, values);
                saveData = resolver.OpenOutputStream(imageUri);
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, saveData);
                saveData.Flush();
                saveData.Close();     
            }
            else if (Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted)) //判斷SD卡是否插入  
            {
                string sdCardPath = "";
                if (isShare)
                {
                    sdCardPath = Android.App.Application.Context.CacheDir.AbsolutePath + Java.IO.File.Separator + "images" + Java.IO.File.Separator;
                }
                else
                {
                    sdCardPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath+ Java.IO.File.Separator + "VALNETIX" + Java.IO.File.Separator; //取得SD卡路徑
                }
                // Mkdir creates only the last folder, so the parent folder must already exist.
                files = new Java.IO.File(sdCardPath);
                if (!files.Exists())
                {
                    files.Mkdir();
                }
                using (FileStream fs = new FileStream(sdCardPath + name, FileMode.Create))
                {
                    fs.Write(ImageData, 0, ImageData.Length); 
                    fs.Close();
                }
                // Points files at the written image so that it can be media-scanned and turned
                // into a file URI below.
                files = new Java.IO.File(files, name);
            }

            // Only the pre-API 29 branch sets files, so the scan and the file URI apply only to
            // images written directly to a path.
            if(files != null)
            {
                MediaScannerConnection.ScanFile(context, new[] { files.ToString() }, null, null);
                imageUri = Android.Net.Uri.FromFile(files);
            }


            if (isShare)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    Intent it = new Intent();
                    it.SetAction(Intent.ActionSend);
                    it.PutExtra(Intent.ExtraStream, imageUri);
                    it.SetType("image/*");
                    context.StartActivity(Intent.CreateChooser(it, "選擇分享工具"));
                }
                else
                {
                    // This rebuilds the cache/images/name file that the sharing branch wrote. The
                    // FileProvider authority is the package name plus ".provider", which has to
                    // match the provider declared for the app.
                    Java.IO.File file = new Java.IO.File(new Java.IO.File(Android.App.Application.Context.CacheDir, "images"), name);
                    Android.Net.Uri uri_image_share = FileProvider.GetUriForFile(context, context.PackageName + ".provider", file);

                    if (uri_image_share != null)
                    {
                        Intent intent = new Intent();
                        intent.SetAction(Intent.ActionSend);
                        // Grants the receiving app read access to the content URI for as long as
                        // it handles the intent.
                        intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        intent.SetDataAndType(uri_image_share, context.ContentResolver.GetType(uri_image_share));
                        intent.PutExtra(Intent.ExtraStream, uri_image_share);
                        context.StartActivity(Intent.CreateChooser(intent, "選擇分享工具"));

                    }
                }
                
                
            }
            else
            {
                // When saving, a media-scan broadcast is sent for imageUri on every API level,
                // followed by a completion toast.
                Android.Content.Intent mediaScanIntent = new Android.Content.Intent(Android.Content.Intent.ActionMediaScannerScanFile);
                mediaScanIntent.SetData(imageUri);
                context.SendBroadcast(mediaScanIntent);
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "儲存完成", Android.Widget.ToastLength.Short).Show();
            }

        }

        /// <summary>
        /// Prepares a file in cache/images named from the current time (pattern yyyyMMdd_HHmmss)
        /// and asks the camera app to write its photo there. The returned task completes through
        /// the same activity completion source as the gallery picker.
        /// </summary>
        public Task<Stream> GetImageWithCamera(string type)
        {
            Context context = Xamarin.Forms.Forms.Context;
            var intentCamera = new Intent(MediaStore.ActionImageCapture);
            currentPhotoPath = Android.App.Application.Context.CacheDir.AbsolutePath + Java.IO.File.Separator + "images" + Java.IO.File.Separator;
            var timeStamp = new SimpleDateFormat("yyyyMMdd_HHmmss").Format(new Date());
            var imageFileName = "JPEG_" + timeStamp + "_" + ".png";
            Java.IO.File picturePath = new Java.IO.File(currentPhotoPath);
            if(!picturePath.Exists())
            {
                picturePath.Mkdir();
            }
            var imageFile = new Java.IO.File(picturePath, imageFileName);
            var activity = (Xamarin.Forms.Forms.Context as MainActivity);
            // Stores the absolute path on the activity, because the camera returns nothing that
            // names the file it wrote.
            activity.currentPhotoPath = imageFile.AbsolutePath;
            // The camera receives a content URI from the same FileProvider authority that the
            // sharing code uses, not a raw file path.
            var photoUri = FileProvider.GetUriForFile(context, context.PackageName + ".provider", imageFile);
            intentCamera.PutExtra(MediaStore.ExtraOutput, photoUri);

            // "RESIZE" maps to the thumbnail request code, while "RAW" and every other type map to
            // the original-size request code.
            switch (type)
            {
                case "RESIZE":
                    activity.StartActivityForResult(
                        intentCamera, MainActivity.PickImageId_TAKEPICTURE_THUMBNAIL);
                    break;
                case "RAW":
                    activity.StartActivityForResult(
                        intentCamera, MainActivity.PickImageId_TAKEPICTURE_ORIGINAL);
                    break;
                default:
                    activity.StartActivityForResult(
                        intentCamera, MainActivity.PickImageId_TAKEPICTURE_ORIGINAL);
                    break;
            }

            
            // As in GetImageStreamAsync, the source is created after the activity is started and
            // replaces any earlier one.
            activity.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();
            return activity.PickImageTaskCompletionSource.Task;
        }

        /// <summary>
        /// Does the same scaling and PNG encoding as the static ResizeImage, but as an instance
        /// method; the aspect ratio is not kept.
        /// </summary>
        public byte[] ResizeCustomImage(byte[] imageData, float width, float height)
        {
            var bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            var scaledBitmap = Bitmap.CreateScaledBitmap(bitmap, (int)width, (int)height, false);
            using (MemoryStream ms = new MemoryStream())
            {
                scaledBitmap.Compress(Bitmap.CompressFormat.Png, 100, ms);
                return ms.ToArray();
            }
        }

    }

}
