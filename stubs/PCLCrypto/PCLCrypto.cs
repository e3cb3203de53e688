// Stand-in for PCLCrypto (WinRTCrypto's buffer, RSA-OAEP and AES-CBC), handing on to System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum AsymmetricAlgorithm { RsaOaepSha1 }

    public enum SymmetricAlgorithm { AesCbcPkcs7 }

    public enum CryptographicPrivateKeyBlobType { Pkcs1RsaPrivateKey }

    public interface ICryptographicKey { }

    class RsaKey : ICryptographicKey
    {
        internal readonly RSA Rsa = RSA.Create();
    }

    class AesKey : ICryptographicKey
    {
        internal readonly Aes Aes = Aes.Create();
    }

    public class AsymmetricKeyAlgorithmProvider
    {
        /// <summary>
        /// The blob type is ignored and the key is always read as PKCS#1, unlike PCLCrypto, which
        /// reads the key in the format it is given.
        /// </summary>
        public ICryptographicKey ImportKeyPair(byte[] keyBlob, CryptographicPrivateKeyBlobType blobType)
        {
            var key = new RsaKey();
            key.Rsa.ImportRSAPrivateKey(keyBlob, out _);
            return key;
        }
    }

    public class SymmetricKeyAlgorithmProvider
    {
        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
        {
            var key = new AesKey();
            key.Aes.Key = keyMaterial;
            return key;
        }
    }

    public static class WinRTCrypto
    {
        public static class CryptographicBuffer
        {
            public static byte[] DecodeFromBase64String(string value) => Convert.FromBase64String(value);
        }

        public static class AsymmetricKeyAlgorithmProvider
        {
            /// <summary>
            /// Both OpenAlgorithm methods ignore their argument and give the same provider for any
            /// value, whereas PCLCrypto returns a provider for the algorithm asked for.
            /// </summary>
            public static PCLCrypto.AsymmetricKeyAlgorithmProvider OpenAlgorithm(AsymmetricAlgorithm algorithm) => new PCLCrypto.AsymmetricKeyAlgorithmProvider();
        }

        public static class SymmetricKeyAlgorithmProvider
        {
            public static PCLCrypto.SymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => new PCLCrypto.SymmetricKeyAlgorithmProvider();
        }

        public static class CryptographicEngine
        {
            public static byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null) => key is RsaKey rsa
                ? rsa.Rsa.Encrypt(data, RSAEncryptionPadding.OaepSHA1) : ((AesKey)key).Aes.EncryptCbc(data, iv, PaddingMode.PKCS7);

            public static byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null) => key is RsaKey rsa
                ? rsa.Rsa.Decrypt(data, RSAEncryptionPadding.OaepSHA1) : ((AesKey)key).Aes.DecryptCbc(data, iv, PaddingMode.PKCS7);
        }
    }
}
