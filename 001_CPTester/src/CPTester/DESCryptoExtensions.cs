/*
 * Adds extension methods that build DES encryptors and decryptors for keys that the provider's
 * public CreateEncryptor and CreateDecryptor refuse as weak. Where the provider type has a
 * non-public _NewEncryptor instance method, it is called through reflection. Its arguments are the
 * key, mode, IV, feedback size and a direction flag. Otherwise the transform is built through
 * MonoWeakKey. The parameterless overloads feed the provider's own Key and IV into the same path.
 */
using System.Reflection;
using System.Security.Cryptography;

namespace CPTester
{
    public static class DESCryptoExtensions
    {
        public static ICryptoTransform CreateWeakEncryptor(this DESCryptoServiceProvider cryptoProvider, byte[] key, byte[] iv)
        {
            var methodInfo = cryptoProvider.GetType().GetMethod("_NewEncryptor", BindingFlags.NonPublic | BindingFlags.Instance);
            // On this branch the transform is built with the provider's Key rather than the given
            // one, and MonoWeakKey then sets the given key.
            if (methodInfo == null)
                return MonoWeakKey(cryptoProvider.CreateEncryptor(cryptoProvider.Key, iv), key);
            // The last argument picks the direction: 0 here for encryption, 1 in
            // CreateWeakDecryptor, and both go through the same _NewEncryptor.
            object[] parameters = new object[] { key, cryptoProvider.Mode, iv, cryptoProvider.FeedbackSize, 0 };
            // Invoke wraps any exception thrown by the target in TargetInvocationException. The as
            // cast yields null if the result is not an ICryptoTransform.
            ICryptoTransform transform = methodInfo.Invoke(cryptoProvider, parameters) as ICryptoTransform;
            return transform;
        }

        public static ICryptoTransform CreateWeakDecryptor(this DESCryptoServiceProvider cryptoProvider, byte[] key, byte[] iv)
        {
            var methodInfo = cryptoProvider.GetType().GetMethod("_NewEncryptor", BindingFlags.NonPublic | BindingFlags.Instance);
            if (methodInfo == null)
                return MonoWeakKey(cryptoProvider.CreateDecryptor(cryptoProvider.Key, iv), key);
            object[] parameters = new object[] { key, cryptoProvider.Mode, iv, cryptoProvider.FeedbackSize, 1 };
            ICryptoTransform transform = methodInfo.Invoke(cryptoProvider, parameters) as ICryptoTransform;
            return transform;
        }

        /// <summary>
        /// Mono has no _NewEncryptor and refuses weak keys when a transform is made, so the transform
        /// is made with the provider's own strong key and then given the real one.
        /// </summary>
        private static ICryptoTransform MonoWeakKey(ICryptoTransform transform, byte[] key)
        {
            transform.GetType().GetMethod("SetKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(transform, new object[] { key });
            return transform;
        }

        /// <summary>
        /// Reading Key or IV on a provider that has none yet makes it generate random values.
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
