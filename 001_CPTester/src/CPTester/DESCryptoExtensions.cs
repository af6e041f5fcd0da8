using System.Reflection;
using System.Security.Cryptography;

namespace CPTester
{
    /// <summary>
    /// Builds DES transforms through the provider's non-public _NewEncryptor, which accepts keys
    /// the public CreateEncryptor rejects as weak.
    /// </summary>
    public static class DESCryptoExtensions
    {
        public static ICryptoTransform CreateWeakEncryptor(this DESCryptoServiceProvider cryptoProvider, byte[] key, byte[] iv)
        {
            var methodInfo = cryptoProvider.GetType().GetMethod("_NewEncryptor", BindingFlags.NonPublic | BindingFlags.Instance);
            // The last argument picks the direction: 0 encrypts and 1 decrypts. Mode and feedback
            // size come from the provider.
            object[] parameters = new object[] { key, cryptoProvider.Mode, iv, cryptoProvider.FeedbackSize, 0 };
            // Mono has no _NewEncryptor: there the public call serves, which refuses weak keys.
            ICryptoTransform transform = methodInfo == null ? cryptoProvider.CreateEncryptor(key, iv) : methodInfo.Invoke(cryptoProvider, parameters) as ICryptoTransform;
            return transform;
        }

        public static ICryptoTransform CreateWeakDecryptor(this DESCryptoServiceProvider cryptoProvider, byte[] key, byte[] iv)
        {
            var methodInfo = cryptoProvider.GetType().GetMethod("_NewEncryptor", BindingFlags.NonPublic | BindingFlags.Instance);
            object[] parameters = new object[] { key, cryptoProvider.Mode, iv, cryptoProvider.FeedbackSize, 1 };
            ICryptoTransform transform = methodInfo == null ? cryptoProvider.CreateDecryptor(key, iv) : methodInfo.Invoke(cryptoProvider, parameters) as ICryptoTransform;
            return transform;
        }

        /// <summary>
        /// Uses the provider's own Key and IV.
        /// </summary>
        public static ICryptoTransform CreateWeakEncryptor(this DESCryptoServiceProvider cryptoProvider)
        {
            return cryptoProvider.CreateWeakEncryptor(cryptoProvider.Key, cryptoProvider.IV);
        }

        public static ICryptoTransform CreateWeakDecryptor(this DESCryptoServiceProvider cryptoProvider)
        {
            return cryptoProvider.CreateWeakDecryptor(cryptoProvider.Key, cryptoProvider.IV);
        }

    }
}
