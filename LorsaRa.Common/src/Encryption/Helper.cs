/*
 * Symmetric encryption of strings and in-memory SecureString conversion, as static methods and
 * extension methods. EncryptString turns text into bytes with the given encoding and runs them
 * through the algorithm's encryptor. DecryptBytes reverses this, so the same algorithm settings
 * (key, IV, mode, padding) and the same encoding must be used on both sides. The extension methods
 * Encrypt and Decrypt only reorder the arguments. ToSecureString and ToUnsecureString copy text
 * into and out of SecureString.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace LorsaRa.Common.Encryption
{
    public static class Helper
    {
        public static byte[] EncryptString(SymmetricAlgorithm symetricAlgorithm, string input, Encoding encoding)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(input, "input");
            ValidationHelper.ValidateNonNullArgument(symetricAlgorithm, "symetricAlgorithm");
            ValidationHelper.ValidateNonNullArgument(encoding, "encoding");

            var buffer = encoding.GetBytes(input);

            using (var encryptor = symetricAlgorithm.CreateEncryptor())
            {
                // TransformFinalBlock handles the whole buffer in one call, padding included, so
                // the result is the complete ciphertext.
                return encryptor.TransformFinalBlock(buffer, 0, buffer.Length);
            }

        }

        public static string DecryptBytes(SymmetricAlgorithm symetricAlgorithm, byte[] input, Encoding encoding)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(input, "input");
            ValidationHelper.ValidateNonNullArgument(symetricAlgorithm, "symetricAlgorithm");
            ValidationHelper.ValidateNonNullArgument(encoding, "encoding");

            using (var decryptor = symetricAlgorithm.CreateDecryptor())
            {
                // Decryption fails here if the key, IV or padding differ from those used for
                // encryption.
                var result = decryptor.TransformFinalBlock(input, 0, input.Length);
                // Bytes are decoded with the caller's encoding, which must match the one given to
                // EncryptString.
                return encoding.GetString(result);
            }
        }

        public static byte[] Encrypt(this string input, SymmetricAlgorithm symetricAlgorithm, Encoding encoding)
        {
            return EncryptString(symetricAlgorithm, input, encoding);
        }

        public static string Decrypt(this byte[] input, SymmetricAlgorithm symetricAlgorithm, Encoding encoding)
        {
            return DecryptBytes(symetricAlgorithm, input, encoding);
        }

        public static SecureString ToSecureString(this string value, bool markReadOnly = false)
        {
            // Null or empty text gives null, not an empty SecureString, so callers must check for
            // null.
            if (string.IsNullOrEmpty(value))
                return null;
            var result = new SecureString();
            foreach (var x in value.ToCharArray())
                result.AppendChar(x);
            // When markReadOnly is true, the result can no longer be appended to or modified.
            if (markReadOnly)
                result.MakeReadOnly();
            return result;
        }
        public static SecureString ToReadOnlySecureString(this string value)
        {
            return ToSecureString(value, true);
        }

        public static string ToUnsecureString(this SecureString secureString)
        {
            if (TypeHelper.IsNull(secureString))
                return null;
            // Starts as IntPtr.Zero, so the finally block has a defined value even if the copy to
            // unmanaged memory throws.
            var unmanagedString = System.IntPtr.Zero;
            try 
            {
                // The characters are copied into unmanaged memory and then into a managed string.
                // The unmanaged copy is zeroed and freed in the finally block; the returned
                // managed string stays in ordinary memory.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }
    }
}
