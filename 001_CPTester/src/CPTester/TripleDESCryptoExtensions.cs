using System.Reflection;
using System.Security.Cryptography;

namespace CPTester
{
    /// <summary>
    /// Triple DES counterpart of DESCryptoExtensions; it reaches the same non-public _NewEncryptor
    /// by reflection to get past the weak-key check.
    /// </summary>
    public static class TripleDESCryptoExtensions
    {
        public static ICryptoTransform CreateWeakEncryptor(this TripleDESCryptoServiceProvider cryptoProvider, byte[] key, byte[] iv)
        {
            var methodInfo = cryptoProvider.GetType().GetMethod("_NewEncryptor", BindingFlags.NonPublic | BindingFlags.Instance);
            if (methodInfo == null)     // Mono has no _NewEncryptor; its own check refuses only weak keys
                return cryptoProvider.CreateEncryptor(key, iv);
            // The last argument picks the direction: 0 encrypts and 1 decrypts. Mode and feedback
            // size are taken from the provider.
            object[] parameters = new object[] { key, cryptoProvider.Mode, iv, cryptoProvider.FeedbackSize, 0 };
            ICryptoTransform transform = methodInfo.Invoke(cryptoProvider, parameters) as ICryptoTransform;
            return transform;
        }

        public static ICryptoTransform CreateWeakDecryptor(this TripleDESCryptoServiceProvider cryptoProvider, byte[] key, byte[] iv)
        {
            var methodInfo = cryptoProvider.GetType().GetMethod("_NewEncryptor", BindingFlags.NonPublic | BindingFlags.Instance);
            if (methodInfo == null)     // Mono has no _NewEncryptor; its own check refuses only weak keys
                return cryptoProvider.CreateDecryptor(key, iv);
            object[] parameters = new object[] { key, cryptoProvider.Mode, iv, cryptoProvider.FeedbackSize, 1 };
            ICryptoTransform transform = methodInfo.Invoke(cryptoProvider, parameters) as ICryptoTransform;
            return transform;
        }

        /// <summary>
        /// Uses the provider's own Key and IV.
        /// </summary>
        public static ICryptoTransform CreateWeakEncryptor(this TripleDESCryptoServiceProvider cryptoProvider)
        {
            return cryptoProvider.CreateWeakEncryptor(cryptoProvider.Key, cryptoProvider.IV);
        }

        public static ICryptoTransform CreateWeakDecryptor(this TripleDESCryptoServiceProvider cryptoProvider)
        {
            return cryptoProvider.CreateWeakDecryptor(cryptoProvider.Key, cryptoProvider.IV);
        }

    }
}
