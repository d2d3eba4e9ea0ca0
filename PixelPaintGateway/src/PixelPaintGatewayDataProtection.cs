/*
 * Encrypts and decrypts short strings, such as the stored password, with Windows DPAPI plus Base64
 * so they fit in text configuration; on the same machine Unprotect reverses Protect.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PixelPaintGateway
{
    public static class PixelPaintGatewayDataProtection
    {
        public static string Protect(string stringToEncrypt)
        {
            try
            {
                // Null input, empty input and every failure all return an empty string, so callers
                // cannot tell a failure from an empty value.
                if (string.IsNullOrEmpty(stringToEncrypt)) return string.Empty;

                var buffer = Encoding.UTF8.GetBytes(stringToEncrypt);
                // LocalMachine scope binds the blob to this computer rather than to a user, so it
                // decrypts only on the machine that created it.
                buffer = ProtectedData.Protect(buffer, null, DataProtectionScope.LocalMachine);
                return Convert.ToBase64String(buffer);
            }
            catch (CryptographicException)
            {
            }
            catch (FormatException)
            {
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        public static string Unprotect(string stringToDecrypt)
        {
            try
            {
                if (string.IsNullOrEmpty(stringToDecrypt)) return string.Empty;
                var buffer = Convert.FromBase64String(stringToDecrypt);
                buffer = ProtectedData.Unprotect(buffer, null, DataProtectionScope.LocalMachine);
                return Encoding.UTF8.GetString(buffer);
            }
            catch (CryptographicException)
            {
            }
            catch (FormatException)
            {
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }
    }

}
