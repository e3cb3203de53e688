// Stand-in for AndroidX Security: EncryptedSharedPreferences (values under AES-GCM) and MasterKeys, the key and the values kept in the phone's storage.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Newtonsoft.Json.Linq;
using Stubs;

namespace AndroidX.Security.Crypto
{
    public static class MasterKeys
    {
        public static readonly Java.Lang.Object Aes256GcmSpec = new Java.Lang.Object();

        public static string GetOrCreate(Java.Lang.Object keyGenParameterSpec)
        {
            var path = Phone.Storage("data", "misc", "keystore", "_androidx_security_master_key_");
            if (!File.Exists(path)) File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(32));
            return "_androidx_security_master_key_";
        }
    }

    public class EncryptedSharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        public enum PrefKeyEncryptionScheme { Aes256Siv }

        public enum PrefValueEncryptionScheme { Aes256Gcm }

        readonly string file;
        readonly byte[] key;
        readonly JObject values;

        EncryptedSharedPreferences(string file, byte[] key)
        {
            this.file = file;
            this.key = key;
            values = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        public static ISharedPreferences Create(string fileName, string masterKeyAlias, Context context, PrefKeyEncryptionScheme prefKeyEncryptionScheme, PrefValueEncryptionScheme prefValueEncryptionScheme)
            => new EncryptedSharedPreferences(Phone.Storage("data", "data", context.PackageName, "shared_prefs", fileName + ".json"), File.ReadAllBytes(Phone.Storage("data", "misc", "keystore", masterKeyAlias)));

        /// <summary>
        /// Key names become a Base64 HMAC-SHA256 digest, not AES-256-SIV ciphertext as in AndroidX
        /// Security, so the scheme arguments to Create are ignored.
        /// </summary>
        string Name(string name) => Convert.ToBase64String(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(name)));

        public string GetString(string name, string defValue)
        {
            if (!(values[Name(name)] is JToken stored)) return defValue;
            var sealedValue = Convert.FromBase64String((string)stored);
            var plain = new byte[sealedValue.Length - 28];
            using (var aes = new AesGcm(key, 16)) aes.Decrypt(sealedValue.AsSpan(0, 12), sealedValue.AsSpan(12, plain.Length), sealedValue.AsSpan(12 + plain.Length), plain, Encoding.UTF8.GetBytes(name));
            return Encoding.UTF8.GetString(plain);
        }

        /// <summary>
        /// Edits land in the shared values at once and show in GetString before Apply, unlike
        /// Android, whose editor holds changes until apply or commit.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;

        public ISharedPreferencesEditor PutString(string name, string value)
        {
            if (value == null) return Remove(name);
            var plain = Encoding.UTF8.GetBytes(value);
            var sealedValue = new byte[28 + plain.Length];
            RandomNumberGenerator.Fill(sealedValue.AsSpan(0, 12));
            using (var aes = new AesGcm(key, 16)) aes.Encrypt(sealedValue.AsSpan(0, 12), plain, sealedValue.AsSpan(12, plain.Length), sealedValue.AsSpan(12 + plain.Length), Encoding.UTF8.GetBytes(name));
            values[Name(name)] = Convert.ToBase64String(sealedValue);
            return this;
        }

        public ISharedPreferencesEditor Remove(string name)
        {
            values.Remove(Name(name));
            return this;
        }

        public ISharedPreferencesEditor Clear()
        {
            values.RemoveAll();
            return this;
        }

        public void Apply() => File.WriteAllText(file, values.ToString());
    }
}
