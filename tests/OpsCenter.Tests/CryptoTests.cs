using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using OpsCenter.Sources.AppConfig;
using Xunit;

namespace OpsCenter.Tests
{
    /// <summary>The crypto that the /C configuration rests on, with keys that the test makes.</summary>
    public class CryptoTests
    {
        [Fact]
        public void PasswordEncryptionRoundTripsAndRefusesAWrongPassword ()
        {
            byte[] plain = Encoding.UTF8.GetBytes("{\"APPNAME\":\"x\"}");
            byte[] encrypted = CryptoManager.Encrypt(plain, "right");

            Assert.Equal(plain, CryptoManager.Decrypt(encrypted, "right"));
            Assert.Throws<InvalidCipherTextException>(() => CryptoManager.Decrypt(encrypted, "wrong"));
        }

        [Fact]
        public void PemKeysSignVerifyAndEncryptAsymmetric ()
        {
            var generator = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
            AsymmetricKeyParameter privateKey = ACryptoManager.LoadPrivateKey(Pem(pair));
            AsymmetricKeyParameter publicKey = ACryptoManager.LoadPublicKey(Pem(pair.Public));
            byte[] data = Encoding.UTF8.GetBytes("signed configuration");

            byte[] signature = ACryptoManager.Sign(data, privateKey);
            Assert.True(ACryptoManager.VerifySignature(data, signature, publicKey));
            data[0] ^= 1;
            Assert.False(ACryptoManager.VerifySignature(data, signature, publicKey));

            byte[] secret = { 1, 2, 3, 4 };
            byte[] decrypted = ACryptoManager.DecryptAsymmetric(ACryptoManager.EncryptAsymmetric(secret, publicKey), privateKey);
            Assert.Equal(secret, decrypted);
            Assert.NotEqual(ACryptoManager.EncryptAsymmetric(secret, publicKey), ACryptoManager.EncryptAsymmetric(secret, publicKey));
        }

        private static Stream Pem (object key)
        {
            var text = new StringWriter();
            new PemWriter(text).WriteObject(key);
            return new MemoryStream(Encoding.UTF8.GetBytes(text.ToString()));
        }
    }
}
