using System;
using System.Security.Cryptography;
using System.Text;

namespace Evvitro.PO.Backend.Security
{
    /// <summary>
    /// Builds the credential token t that every request carries: user name and password joined by
    /// '|', encrypted with AES (CBC, PKCS7) and written as base64. The server holds the same key.
    /// </summary>
    public static class AES
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("Evv1tr0-PO-Cl13nt-T0k3n-K3y-256!");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("Evv1tr0-PO-IV-16");

        public static string GetEncryptedLoginText(string userName, string password)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = IV;
                byte[] plain = Encoding.UTF8.GetBytes(userName + "|" + password);
                return Convert.ToBase64String(aes.EncryptCbc(plain, IV));
            }
        }
    }
}
