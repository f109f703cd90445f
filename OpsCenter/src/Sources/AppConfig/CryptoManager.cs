/*
 * Encrypts and decrypts bytes under a password with AES in GCM mode, taking the key from the
 * password through PBKDF2 over SHA-256. Encrypt draws a fresh 64-byte nonce and 64-byte salt on
 * each call, derives a 32-byte key with 50,000 iterations, and returns the nonce, then the salt,
 * then the ciphertext with its 16-byte tag. Decrypt reads that same layout back, so both methods
 * must keep the same sizes and order. A wrong password or altered bytes make the tag check in
 * DoFinal throw.
 */
using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace OpsCenter.Sources.AppConfig
{
    public static class CryptoManager
    {
        /// <summary>
        /// Sizes are in bytes; the code multiplies keySize and macSize by 8 to get bits, so 32
        /// gives an AES-256 key and 16 a 128-bit tag.
        /// </summary>
        private const int keySize = 32;
        private const int macSize = 16;
        private const int nonceSize = 64;
        private const int saltSize = 64;
        private const int iterations = 50000;

        /// <summary>
        /// Fills a new array of the given length from BouncyCastle's SecureRandom; a length of zero
        /// gives an empty array.
        /// </summary>
        public static byte[] Random (int length)
        {
            var random = new byte[length];
            var rnd = new SecureRandom();
            rnd.NextBytes(random);
            return random;
        }

        public static byte[] Encrypt (byte[] plainText, string password)
        {
            var nonce = Random(nonceSize);
            var salt = Random(saltSize);
            var key = DeriveKey(password, salt);
            var cipher = new GcmBlockCipher(new AesEngine());
            var aeadParameters = new AeadParameters(new KeyParameter(key), macSize * 8, nonce);
            cipher.Init(true, aeadParameters);
            // When encrypting, GetOutputSize adds room for the 16-byte tag, so 10 plaintext bytes
            // need 26 bytes here.
            var cipherText = new byte[cipher.GetOutputSize(plainText.Length)];
            var len = cipher.ProcessBytes(plainText, 0, plainText.Length, cipherText, 0);
            cipher.DoFinal(cipherText, len);
            using(var combinedStream = new MemoryStream())
            {
                using(var binaryWriter = new BinaryWriter(combinedStream))
                {
                    // Write(byte[]) puts raw bytes with no length prefix, which is why Decrypt
                    // reads fixed sizes: a 10-byte input comes out as 64 + 64 + 26 = 154 bytes.
                    binaryWriter.Write(nonce);
                    binaryWriter.Write(salt);
                    binaryWriter.Write(cipherText);
                    return combinedStream.ToArray();
                }
            }
        }

        public static byte[] Decrypt (byte[] encrypted, string password)
        {
            using(var combinedStream = new MemoryStream(encrypted))
            {
                using(var binaryReader = new BinaryReader(combinedStream))
                {
                    var nonce = binaryReader.ReadBytes(nonceSize);
                    var salt = binaryReader.ReadBytes(saltSize);
                    var key = DeriveKey(password, salt);
                    var cipher = new GcmBlockCipher(new AesEngine());
                    var aeadParameters = new AeadParameters(new KeyParameter(key), macSize * 8, nonce);
                    cipher.Init(false, aeadParameters);
                    // Everything after the first 128 bytes is ciphertext plus tag, e.g. 154 - 64 -
                    // 64 = 26 bytes.
                    var cipherText = binaryReader.ReadBytes(encrypted.Length - salt.Length - nonce.Length);
                    var plainText = new byte[cipher.GetOutputSize(cipherText.Length)];
                    var len = cipher.ProcessBytes(cipherText, 0, cipherText.Length, plainText, 0);
                    // DoFinal checks the tag before the plaintext is returned; when decrypting,
                    // GetOutputSize has already removed the tag, so 26 bytes give 10.
                    cipher.DoFinal(plainText, len);
                    return plainText;
                }
            }
        }

        private static byte[] DeriveKey (string password, byte[] salt)
        {
            var generator = new Pkcs5S2ParametersGenerator(new Sha256Digest());
            generator.Init(PbeParametersGenerator.Pkcs12PasswordToBytes(password.ToCharArray()), salt, iterations);
            // Asking for 256 bits yields the 32-byte key that both Encrypt and Decrypt rebuild
            // from the same password and salt.
            var keyParameter = (KeyParameter)generator.GenerateDerivedMacParameters(keySize * 8);
            return keyParameter.GetKey();
        }
    }
}
