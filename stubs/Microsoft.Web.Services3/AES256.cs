// Stand-in for WSE 3.0 (Microsoft.Web.Services3), which no package registry serves: only the AES256 members that
// HotFixCommon calls (KeyBytes, EncryptionFormatter.Encrypt/Decrypt). AES-256-CBC, PKCS7 padding, a random IV
// written before the cipher text. It is not byte-compatible with the real library.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Microsoft.Web.Services3.Security.Cryptography
{
    public class AES256
    {
        private byte[] keyBytes;

        public byte[] KeyBytes
        {
            set
            {
                if (value == null || value.Length != 32)
                    throw new CryptographicException("AES256 needs a key of 32 bytes.");
                keyBytes = value;
            }
        }

        public SymmetricEncryptionFormatter EncryptionFormatter
        {
            get { return new SymmetricEncryptionFormatter(keyBytes); }
        }
    }

    public class SymmetricEncryptionFormatter
    {
        private readonly byte[] keyBytes;

        internal SymmetricEncryptionFormatter(byte[] keyBytes)
        {
            if (keyBytes == null)
                throw new CryptographicException("AES256 key is not set.");
            this.keyBytes = keyBytes;
        }

        public byte[] Encrypt(byte[] plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = keyBytes;
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        crypto.Write(plainText, 0, plainText.Length);
                    return output.ToArray();
                }
            }
        }

        public byte[] Decrypt(byte[] cipherText)
        {
            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                if (cipherText.Length < iv.Length * 2)
                    throw new CryptographicException("Cipher text is too short.");
                Array.Copy(cipherText, iv, iv.Length);
                aes.Key = keyBytes;
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(cipherText, iv.Length, cipherText.Length - iv.Length);
            }
        }
    }
}
