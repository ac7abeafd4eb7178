/*
 * Encrypts and decrypts byte buffers with a passphrase using Rijndael in CBC mode with PKCS7
 * padding. Both methods derive the same 32-byte key from the passphrase through
 * PasswordDeriveBytes and share one fixed IV, so Decrypt reverses Encrypt only when given the same
 * passphrase. Encrypt reads only the first length bytes of its input. Decrypt returns exactly
 * length bytes, so the caller must know the plaintext length separately from the ciphertext.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace ZombieApocalypse
{
	// Takes an explicit length because our arrays can be unneccessarily long

    public static class Encryption
    {
        /// <summary>
        /// Key size in bits; 256 / 8 asks the derivation for 32 key bytes.
        /// </summary>
        private const Int32 keysize = 256;

        // We deliberately do NOT use a salt, because we want the exact same file content to always
        // result in the exact same encrypted file content
        // (this enables incremental backups based on md5 or crc if required).
        static readonly byte[] initVectorBytes = Encoding.ASCII.GetBytes("wibble439057argh");

        public static Byte[] Encrypt(Byte[] bytes, int length, String passPhrase)
        {
            byte[] keyBytes;
            using (var password = new PasswordDeriveBytes(passPhrase, null))
            {
                keyBytes = password.GetBytes(keysize / 8);
            }

            using (var symmetricKey = new RijndaelManaged())
            {
                symmetricKey.Mode = CipherMode.CBC;
                symmetricKey.Padding = PaddingMode.PKCS7;
                using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(bytes, 0, length);
                            // Writes the padded final block; without it the last block would be
                            // missing from the output. With the default 16-byte block, 20 input
                            // bytes give 32 output bytes, and exactly 16 input bytes also give 32
                            // because PKCS7 adds a whole padding block.
                            cryptoStream.FlushFinalBlock();
                            // Read while the streams are still open, after the final block has
                            // been flushed.
                            return memoryStream.ToArray();
                        }
                    }
                }
            }
        }

        public static Byte[] Decrypt(Byte[] bytes, int length, String passPhrase)
        {
            byte[] keyBytes;
			using (var password = new PasswordDeriveBytes(passPhrase, null))
            {
                keyBytes = password.GetBytes(keysize / 8);
            }

            using (var symmetricKey = new RijndaelManaged())
            {
                symmetricKey.Mode = CipherMode.CBC;
                symmetricKey.Padding = PaddingMode.PKCS7;
                using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes))
                {
                    using (var memoryStream = new MemoryStream(bytes))
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
						{
							// Sized by the caller's length, not the ciphertext length; the stream
							// strips the padding, and any bytes not filled stay zero.
							byte[] r = new byte[length];
							cryptoStream.Read(r, 0, r.Length);
							return r;
                        }
                    }
                }
            }
        }
    }
}
