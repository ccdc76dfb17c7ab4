// Stand-in for the COM class ALENCODELib.EncodeClass (a product COM component that can't be had here): a keyed,
// reversible encoding. The key text is hashed to an AES-256 key; the result is Base64 of a random IV and the cipher text.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ALENCODELib
{
    public class EncodeClass
    {
        public string EncodeString(string Text, string Key)
        {
            using (Aes aes = CreateAes(Key))
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(Text);
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        crypto.Write(plain, 0, plain.Length);
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public string DecodeString(string Text, string Key)
        {
            byte[] data = Convert.FromBase64String(Text);
            using (Aes aes = CreateAes(Key))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
            }
        }

        private static Aes CreateAes(string Key)
        {
            if (String.IsNullOrEmpty(Key))
                throw new ArgumentException("An encoding key is needed.", "Key");
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(Key));
            return aes;
        }
    }
}
