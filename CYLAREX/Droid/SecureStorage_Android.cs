/*
 * Keeps string key-value pairs encrypted on the device. The preferences file is opened on first
 * use and reused after that, and writes go through Apply, so they reach disk in the background.
 */
using Android.Content;
using AndroidX.Security.Crypto;
using CYLAREX;
using CYLAREX.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(SecureStorage_Android))]
namespace CYLAREX.Droid
{
    /// <summary>
    /// Values kept in EncryptedSharedPreferences, under a master key from the Android keystore.
    /// </summary>
    public class SecureStorage_Android : ISecureStorage
    {
        private const string PREFERENCES_NAME = "secure_storage";

        private ISharedPreferences __Preferences;
        protected ISharedPreferences _Preferences
        {
            get
            {
                if (__Preferences == null)
                {
                    // GetOrCreate makes the keystore master key once and returns the same alias
                    // after that; SIV encryption of key names is deterministic, so a name always
                    // maps to the same stored entry and lookups work.
                    __Preferences = EncryptedSharedPreferences.Create(PREFERENCES_NAME, MasterKeys.GetOrCreate(MasterKeys.Aes256GcmSpec), Android.App.Application.Context,
                        EncryptedSharedPreferences.PrefKeyEncryptionScheme.Aes256Siv, EncryptedSharedPreferences.PrefValueEncryptionScheme.Aes256Gcm);
                }
                return __Preferences;
            }
        }

        public void SetValue(string key, string value)
        {
            _Preferences.Edit().PutString(key, value).Apply();
        }

        public string GetValue(string key)
        {
            // A missing key gives null.
            return _Preferences.GetString(key, null);
        }

        public void RemoveValue(string key)
        {
            _Preferences.Edit().Remove(key).Apply();
        }

        public void RemoveAll()
        {
            _Preferences.Edit().Clear().Apply();
        }
    }
}
