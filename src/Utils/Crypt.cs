/*
 * Encrypts and decrypts short strings, such as the device password in AppConfig, using a pass
 * phrase built into the class. Crypt.Encrypt prefixes the text with a random 32-character GUID
 * before StringCipher encrypts it, so the same text encrypts differently each time. Crypt.Decrypt
 * removes those 32 characters again. StringCipher derives a 256-bit key per call with PBKDF2 from
 * the pass phrase and a random salt. It then encrypts with Rijndael in CBC mode with 256-bit
 * blocks and returns Base64 of salt, IV and ciphertext joined together.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LWDS.Utils {
    public static class Crypt {
        private static string passPhrase = "PASSPHRASE_PLACEHOLDER";
        public static string Encrypt(string phrase) {
            // The "N" format yields exactly 32 hex digits with no hyphens, which matches the
            // Substring(32) in Decrypt.
            return StringCipher.Encrypt(Guid.NewGuid().ToString("N") + phrase, passPhrase);
        }
        public static string Decrypt(string phrase) {
            // Blank or null input returns an empty string before Base64 decoding is attempted.
            if (string.IsNullOrWhiteSpace(phrase)) return "";
            var phraseWithGuid = StringCipher.Decrypt(phrase, passPhrase);
            return phraseWithGuid.Substring(32);
        }

        private static class StringCipher {
            private const int Keysize = 256;
            private const int DerivationIterations = 1000;

            public static string Encrypt(string plainText, string passPhrase) {
                var saltStringBytes = Generate256BitsOfRandomEntropy();
                var ivStringBytes = Generate256BitsOfRandomEntropy();
                var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
                using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations)) {
                    var keyBytes = password.GetBytes(Keysize / 8);
                    using (var symmetricKey = new RijndaelManaged()) {
                        // A 256-bit block needs a 32-byte IV, which matches the 32 random bytes
                        // generated for it.
                        symmetricKey.BlockSize = 256;
                        symmetricKey.Mode = CipherMode.CBC;
                        symmetricKey.Padding = PaddingMode.PKCS7;
                        using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes)) {
                            using (var memoryStream = new MemoryStream()) {
                                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write)) {
                                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                    cryptoStream.FlushFinalBlock();
                                    // Output layout: bytes 0 to 31 are the salt, 32 to 63 the IV,
                                    // and the rest the ciphertext; Decrypt slices at these
                                    // offsets.
                                    var cipherTextBytes = saltStringBytes.Concat(ivStringBytes).Concat(memoryStream.ToArray()).ToArray();
                                    memoryStream.Close();
                                    cryptoStream.Close();
                                    return Convert.ToBase64String(cipherTextBytes);
                                }
                            }
                        }
                    }
                }
            }
            public static string Decrypt(string cipherText, string passPhrase) {
                var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
                // Keysize / 8 is 32, so the salt is the first 32 bytes, the IV the next 32, and
                // the remainder the ciphertext.
                var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(Keysize / 8).ToArray();
                var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(Keysize / 8).Take(Keysize / 8).ToArray();
                var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((Keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((Keysize / 8) * 2)).ToArray();
                // The same pass phrase, salt and 1000 iterations reproduce the key that Encrypt
                // derived.
                using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations)) {
                    var keyBytes = password.GetBytes(Keysize / 8);
                    using (var symmetricKey = new RijndaelManaged()) {
                        symmetricKey.BlockSize = 256;
                        symmetricKey.Mode = CipherMode.CBC;
                        symmetricKey.Padding = PaddingMode.PKCS7;
                        using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes)) {
                            using (var memoryStream = new MemoryStream(cipherTextBytes)) {
                                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read)) {
                                    // Plaintext without its PKCS7 padding is never longer than the
                                    // ciphertext, so a buffer of that length suffices. Only the
                                    // first decryptedByteCount bytes are decoded.
                                    var plainTextBytes = new byte[cipherTextBytes.Length];
                                    var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                                    memoryStream.Close();
                                    cryptoStream.Close();
                                    return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Fills 32 bytes from the cryptographic random generator; Encrypt calls it once for
            /// the salt and once for the IV.
            /// </summary>
            private static byte[] Generate256BitsOfRandomEntropy() {
                var randomBytes = new byte[32];
                using (var rngCsp = new RNGCryptoServiceProvider()) {
                    rngCsp.GetBytes(randomBytes);
                }
                return randomBytes;
            }
        }
    }
}
