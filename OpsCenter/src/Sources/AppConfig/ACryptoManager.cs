using System.IO;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace OpsCenter.Sources.AppConfig
{
    /// <summary>
    /// RSA helpers on BouncyCastle: PEM key loading, RSA-OAEP block encryption and SHA-512 RSA
    /// signatures.
    /// </summary>
    public static class ACryptoManager
    {
        /// <summary>
        /// The PEM must hold a full key pair, or the cast throws. Disposing the reader also closes
        /// the caller's stream.
        /// </summary>
        public static AsymmetricKeyParameter LoadPrivateKey (Stream fileStream)
        {
            using(var streamReader = new StreamReader(fileStream))
            {
                var pemReader = new PemReader(streamReader);
                var keyPair = (AsymmetricCipherKeyPair)pemReader.ReadObject();
                return keyPair.Private;
            }
        }

        /// <summary>
        /// The PEM must hold a public key alone; a key pair fails the cast.
        /// </summary>
        public static AsymmetricKeyParameter LoadPublicKey (Stream fileStream)
        {
            using(var streamReader = new StreamReader(fileStream))
            {
                var pemReader = new PemReader(streamReader);
                return (AsymmetricKeyParameter)pemReader.ReadObject();
            }
        }

        public static byte[] EncryptAsymmetric (byte[] plainText, AsymmetricKeyParameter publicKey)
        {
            // OAEP pads each block at random, so the same input never gives the same cipher. It
            // handles one block; input longer than the key size less the padding throws.
            var encryptEngine = new OaepEncoding(new RsaEngine());
            encryptEngine.Init(true, publicKey);
            byte[] hexEncodedCipher = encryptEngine.ProcessBlock(plainText, 0, plainText.Length);
            return hexEncodedCipher;
        }

        public static byte[] DecryptAsymmetric (byte[] encrypted, AsymmetricKeyParameter privateKey)
        {
            var decryptEngine = new OaepEncoding(new RsaEngine());
            decryptEngine.Init(false, privateKey);
            return decryptEngine.ProcessBlock(encrypted, 0, encrypted.Length);
        }

        /// <summary>
        /// Sign and VerifySignature must use the same algorithm name, or verification fails.
        /// </summary>
        public static byte[] Sign (byte[] data, AsymmetricKeyParameter privateKey)
        {
            // If you do not want to use SHA512withRSA please replace the string.
            ISigner signer = SignerUtilities.GetSigner("SHA512withRSA");
            signer.Init(true, privateKey);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.GenerateSignature();
        }

        public static bool VerifySignature (byte[] data, byte[] signature, AsymmetricKeyParameter publicKey)
        {
            // If you do not want to use SHA512withRSA please replace the string.
            ISigner signer = SignerUtilities.GetSigner("SHA512withRSA");
            signer.Init(false, publicKey);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(signature);
        }
    }
}
