using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace CloudCommunication
{
    /// <summary>
    /// Encryption of the licence service's requests and answers and of the local licence and device
    /// files. The text format is OpenSSL's salted password AES, as "openssl enc -aes-256-cbc -a -A"
    /// writes it: base64 of "Salted__", an 8-byte salt and the AES-256-CBC cipher text, with key and
    /// IV derived from pass and salt as openssl enc does by default (EVP_BytesToKey, SHA-256, one round).
    /// </summary>
    public class CloudCrypter
    {
        private static readonly byte[] SaltedMagic = Encoding.ASCII.GetBytes("Salted__");

        public CloudCrypter()
        {
        }

        /// <summary>
        /// The request XML encrypted with the client session id as pass. The session id goes first in
        /// clear, on a line of its own, so that the service knows the pass to decrypt it with.
        /// </summary>
        public byte[] EncryptCloudRequest(XmlDocument request, string clientSessionId)
        {
            string body = clientSessionId + "\n" + OpenSSL_EncryptAES(request.OuterXml, clientSessionId);
            return Encoding.UTF8.GetBytes(body);
        }

        /// <summary>
        /// The answer XML, decrypted with the client session id; the service's session id is taken
        /// from its Session/ServerId. Empty when the answer does not decrypt.
        /// </summary>
        public string DecryptCloudResponse(byte[] response, string clientSessionId, ref string serverSessionId)
        {
            string xml = OpenSSL_DecryptAES(Encoding.UTF8.GetString(response), clientSessionId);
            if (String.IsNullOrEmpty(xml))
            {
                return string.Empty;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNode root = doc.LastChild;
            if (root != null && root["Session"] != null && root["Session"]["ServerId"] != null)
            {
                serverSessionId = root["Session"]["ServerId"].InnerText;
            }
            return xml;
        }

        public string OpenSSL_EncryptAES(string plainText, string passphrase)
        {
            byte[] salt = new byte[8];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            byte[] key, iv;
            DeriveKeyAndIV(passphrase, salt, out key, out iv);

            byte[] cipher;
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
            }

            byte[] all = new byte[SaltedMagic.Length + salt.Length + cipher.Length];
            Buffer.BlockCopy(SaltedMagic, 0, all, 0, SaltedMagic.Length);
            Buffer.BlockCopy(salt, 0, all, SaltedMagic.Length, salt.Length);
            Buffer.BlockCopy(cipher, 0, all, SaltedMagic.Length + salt.Length, cipher.Length);
            return Convert.ToBase64String(all);
        }

        /// <summary>
        /// Empty when the text is not in the format or does not decrypt with this pass.
        /// </summary>
        public string OpenSSL_DecryptAES(string encryptedText, string passphrase)
        {
            try
            {
                // openssl breaks its base64 into lines; those breaks are not part of the data.
                byte[] all = Convert.FromBase64String(encryptedText.Replace("\r", "").Replace("\n", "").Trim());
                if (all.Length < 32 || !StartsWithMagic(all))
                {
                    return string.Empty;
                }
                byte[] salt = new byte[8];
                Buffer.BlockCopy(all, SaltedMagic.Length, salt, 0, salt.Length);
                byte[] key, iv;
                DeriveKeyAndIV(passphrase, salt, out key, out iv);

                int offset = SaltedMagic.Length + salt.Length;
                using (Aes aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
                    {
                        byte[] plain = decryptor.TransformFinalBlock(all, offset, all.Length - offset);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (FormatException)
            {
                return string.Empty;
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }
        }

        private static bool StartsWithMagic(byte[] data)
        {
            for (int i = 0; i < SaltedMagic.Length; i++)
            {
                if (data[i] != SaltedMagic[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// OpenSSL's EVP_BytesToKey with one round: D1 = H(pass + salt), Dn = H(Dn-1 + pass + salt),
        /// joined until there are 32 key bytes and 16 IV bytes.
        /// </summary>
        private static void DeriveKeyAndIV(string passphrase, byte[] salt, out byte[] key, out byte[] iv)
        {
            byte[] pass = Encoding.UTF8.GetBytes(passphrase);
            byte[] derived = new byte[48];
            int filled = 0;
            byte[] block = new byte[0];
            using (SHA256 sha = SHA256.Create())
            {
                while (filled < derived.Length)
                {
                    byte[] input = new byte[block.Length + pass.Length + salt.Length];
                    Buffer.BlockCopy(block, 0, input, 0, block.Length);
                    Buffer.BlockCopy(pass, 0, input, block.Length, pass.Length);
                    Buffer.BlockCopy(salt, 0, input, block.Length + pass.Length, salt.Length);
                    block = sha.ComputeHash(input);
                    int take = Math.Min(block.Length, derived.Length - filled);
                    Buffer.BlockCopy(block, 0, derived, filled, take);
                    filled += take;
                }
            }
            key = new byte[32];
            iv = new byte[16];
            Buffer.BlockCopy(derived, 0, key, 0, 32);
            Buffer.BlockCopy(derived, 32, iv, 0, 16);
        }
    }
}
