/*
 * Contracts that the shared code resolves per platform through DependencyService. In the Android
 * code, DeviceHelper_Android, HealthHelper_Android, SecureStorage_Android and Brightness_Android
 * implement four of them. ScannerPage calls IImagePicker's ScanAsync and, when the scan asks for
 * the gallery, DecodeImageAsync.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CYLAREX
{
    public interface IImagePicker
    {
        Task<Stream> GetImageStreamAsync(string type);
        Task<Stream> GetImageWithCamera(string type);
        Task<string> ScanAsync();
        Task<string> DecodeImageAsync();
        byte[] ResizeCustomImage(byte[] imageData, float width, float height);
        void doPicture(string name, Stream data, bool isShare);
    }

    public interface ILineHelper
    {
        bool SendMessage(string msg);
    }

    public interface IRootChecker
    {
        bool IsRooted();
    }

    public interface ISecurityHelper
    {
        bool IsAppSignatureValid();
        bool IsRunOnEmulator();
        bool IsUSBdebugging();
    }

    public interface ISecureStorage
    {
        void SetValue(string key, string value);
        string GetValue(string key);
        void RemoveValue(string key);
        void RemoveAll();
    }

    public interface IBrightness
    {
        void SetBrightness(float brightness);
        float GetBrightness();
    }

    public interface IDeviceHelper
    {
        void OpenSetting();
        bool SendMessage(string msg);
        bool CheckIOSRooted();
        string GetDeviceId();
        string GetDeviceSerial();
        int GetDeviceSdk();
        string GetDeviceModel();
        /// <summary>
        /// In the Android implementation, true means the permission is already granted, and false
        /// means a request was started whose answer comes later.
        /// </summary>
        bool GetPermission(string name);
        bool CheckPermission(string name);
        string GetAppVersion();
        string GetAppBuildNumber();
        string GetAppBuildHash();
        string GetFcmToken();
        /// <summary>
        /// Gives null when nothing is pending.
        /// </summary>
        IDictionary<string, string> GetPendingPushNotification();
        void ClearPendingPushNotification();
        void EnableScreenshot();
        void DisableScreenshot();
        void CloseApp();
        object TWPay(string qrcode);
    }

    public interface IHealthHelper
    {
        Task<bool> GetAuthority();
        /// <summary>
        /// Keeps the total it reads, and HealthHelper then returns it.
        /// </summary>
        Task ReadStepCount();
        HealthInfo HealthHelper();
    }
}
