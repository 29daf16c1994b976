/*
 * Provides stateless helpers for RSA, SHA-512, Base64 and passphrase-based AES, all reached
 * through one lazily created instance. For RSA, text is cut into 85-character segments, each
 * encrypted on its own and carried as 128 Windows-1252 characters, so AsymmetricDecrypt reads the
 * string back in 128-character blocks with the private key from AsymmetricKeys. The symmetric pair
 * writes and reads the OpenSSL salted format: "Salted__", an 8-byte random salt, then AES-256-CBC
 * ciphertext, all in Base64, with key and IV derived from passphrase and salt by DeriveKeyAndIV.
 * Hashes are returned as uppercase hex and compared without regard to case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SYSALIN.ApprovalCenterMiddleWare.Common.Core
{
   
        public sealed class Cryptography
        {
            /// <summary>
            /// Lazy builds the single instance on the first read of Instance; because the
            /// constructor is private, no other instance can be made.
            /// </summary>
            private static readonly Lazy<Cryptography> lazy = new Lazy<Cryptography>(() => new Cryptography());

            public static Cryptography Instance
            {
                get { return lazy.Value; }
            }
            private Cryptography() { }

            #region Constans
            /// <summary>
            /// Plaintext characters per RSA segment. With the default 1024-bit key and OAEP
            /// padding, one block holds at most 86 bytes, so 85 characters fit when
            /// Encoding.Default uses one byte per character.
            /// </summary>
            private const int SegmentLength = 85;
            /// <summary>
            /// Characters per encrypted segment: a 1024-bit RSA block is 128 bytes, and the
            /// single-byte 1252 code page turns each byte into one character.
            /// </summary>
            private const int EncryptedLength = 128;
            #endregion


            #region Asymmetric

            /// <summary>
            /// A fresh key pair is generated on each call and returned as XML. The "PublicKey"
            /// entry holds only modulus and exponent, while "PrivateKey" also holds the private
            /// parameters, so that entry is the one AsymmetricDecrypt needs.
            /// </summary>
            public Dictionary<String, String> AsymmetricKeys()
            {
                using (RSACryptoServiceProvider keyProvider = new RSACryptoServiceProvider())
                {
                    Dictionary<String, String> xmlKeys = new Dictionary<string, string>()
                {
                    { "PublicKey", keyProvider.ToXmlString(false) },
                    { "PrivateKey", keyProvider.ToXmlString(true) }
                };
                    return xmlKeys;
                }
            }

            /// <summary>
            /// Encrypts one segment with OAEP padding (the true argument). The plaintext is encoded
            /// with Encoding.Default, and RSADecrypt decodes with Encoding.Default too, so both
            /// sides must agree on it.
            /// </summary>
            private String RSAEncrypt(String publicKey, String decryptedData)
            {
                String encrytedData = String.Empty;
                using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
                {
                    rsaProvider.FromXmlString(publicKey);
                    byte[] decryptedStream = Encoding.Default.GetBytes(decryptedData);
                    byte[] encryptedStream = rsaProvider.Encrypt(decryptedStream, true);
                    //the cipher bytes are carried as Windows-1252 text, which keeps every byte whatever the host's code page
                    encrytedData = Encoding.GetEncoding(1252).GetString(encryptedStream);

                }
                return encrytedData;
            }
            /// <summary>
            /// Reverses RSAEncrypt: the 1252 text is turned back into the cipher bytes,
            /// OAEP-decrypted with the private key and decoded with Encoding.Default.
            /// </summary>
            private String RSADecrypt(String privateKey, String encryptedData)
            {
                String decrytedData = String.Empty;
                using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
                {
                    rsaProvider.FromXmlString(privateKey);
                    byte[] encryptedStream = Encoding.GetEncoding(1252).GetBytes(encryptedData);
                    byte[] decryptedStream = rsaProvider.Decrypt(encryptedStream, true);
                    decrytedData = Encoding.Default.GetString(decryptedStream);

                }
                return decrytedData;
            }
            /// <summary>
            /// Example: 200 characters give numSegments 3 and segment lengths 85, 85 and 30,
            /// producing 384 output characters. When the length is an exact multiple of 85, such as
            /// 170, the last segment is empty and still yields its own 128-character block, as does
            /// an empty input.
            /// </summary>
            public String AsymmetricEncrypt(String publicKey, String decryptedData)
            {

                int numSegments = (decryptedData.Length / SegmentLength) + 1;
                StringBuilder encryptedData = new StringBuilder();
                for (int i = 0; i < numSegments; i++)
                {
                    int length;
                    // The last segment takes whatever remains after the full 85-character segments
                    // before it.
                    if (i == (numSegments - 1) || decryptedData.Length < SegmentLength)
                    {
                        length = decryptedData.Length - (i * SegmentLength);
                    }
                    else
                    {
                        length = SegmentLength;
                    }
                    string partToEncrypt = decryptedData.Substring(i * SegmentLength, length);
                    encryptedData.Append(RSAEncrypt(publicKey, partToEncrypt));
                }
                return encryptedData.ToString();
            }
            /// <summary>
            /// Integer division splits the input into whole 128-character blocks, each decrypted
            /// alone, with the plaintext parts joined in order; characters past the last whole
            /// block are not read.
            /// </summary>
            public String AsymmetricDecrypt(String privateKey, String encryptedData)
            {
                int numSegments = encryptedData.Length / EncryptedLength;
                StringBuilder decryptedData = new StringBuilder();
                for (int i = 0; i < numSegments; i++)
                {

                    String substring = encryptedData.Substring(i * EncryptedLength, EncryptedLength);
                    decryptedData.Append(RSADecrypt(privateKey, substring));
                }
                return decryptedData.ToString();
            }
            #endregion

            #region Hashing
            /// <summary>
            /// SHA-512 over the UTF-8 bytes gives 64 bytes, which GetStringFromHash returns as 128
            /// uppercase hex characters.
            /// </summary>
            public String GenerateSHA512String(string inputString)
            {
                using (SHA512 sha512 = SHA512Managed.Create())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(inputString);
                    byte[] hash = sha512.ComputeHash(bytes);
                    return GetStringFromHash(hash);
                }
            }
            /// <summary>
            /// Rehashes the input and compares ordinally, ignoring case, so a stored hash written
            /// in lowercase hex still matches.
            /// </summary>
            public Boolean VerifyHash(String input, String hash)
            {
                var newHash = GenerateSHA512String(input);
                StringComparer comparer = StringComparer.OrdinalIgnoreCase;
                if (comparer.Compare(newHash, hash) == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            /// <summary>
            /// A direct ordinal, case-sensitive comparison of the two strings; no hashing is
            /// applied here.
            /// </summary>
            public Boolean VerifyPassword(String input, String native)
            {
                StringComparer comparer = StringComparer.Ordinal;
                if (comparer.Compare(input, native) == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            /// <summary>
            /// X2 writes each byte as two uppercase hex digits with a leading zero, e.g. byte 10
            /// becomes "0A".
            /// </summary>
            private String GetStringFromHash(byte[] hash)
            {
                StringBuilder result = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    result.Append(hash[i].ToString("X2"));
                }
                return result.ToString();
            }
            #endregion


            #region Encoding
            /// <summary>
            /// UTF-32 uses four bytes per character, so "A" becomes 4 bytes and an 8-character
            /// Base64 string; read it back with DecodeFromUTF32, not DecodeFrom64.
            /// </summary>
            public String EncodeToUTF32(String toEncode)
            {
                return Convert.ToBase64String(Encoding.UTF32.GetBytes(toEncode));
            }
            public String DecodeFromUTF32(String encodedData)
            {
                byte[] encodedDataAsBytes = Convert.FromBase64String(encodedData);
                return Encoding.UTF32.GetString(encodedDataAsBytes);
            }
            public String EncodeTo64(string toEncode)
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncode));
            }

            /// <summary>
            /// FromBase64String throws FormatException on text that is not valid Base64.
            /// </summary>
            public String DecodeFrom64(string encodedData)
            {
                byte[] encodedDataAsBytes = Convert.FromBase64String(encodedData);
                return Encoding.UTF8.GetString(encodedDataAsBytes);
            }
            #endregion

            #region Symmetric
            /// <summary>
            /// The layout before Base64 is: bytes 0-7 hold the ASCII text "Salted__", bytes 8-15
            /// the salt, then the ciphertext. A new random salt on each call makes the same text
            /// and passphrase give different output. Empty plaintext throws in
            /// EncryptStringToBytesAes.
            /// </summary>
            public String OpenSSLEncrypt(string plainText, string passCode)
            {
                byte[] key;
                byte[] iv;

                byte[] saltBytes = new byte[8];
                using (RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider())
                {
                    // Fills the 8 salt bytes with random values, none of them zero.
                    provider.GetNonZeroBytes(saltBytes);
                }

                DeriveKeyAndIV(passCode, saltBytes, out key, out iv);

                byte[] encrypted = EncryptStringToBytesAes(plainText, key, iv);

                // The extra 8 bytes hold the "Salted__" marker, so the array is 16 bytes longer
                // than the ciphertext.
                byte[] encryptedWithPrefix = new byte[saltBytes.Length + encrypted.Length + 8];

                Buffer.BlockCopy(Encoding.ASCII.GetBytes("Salted__"), 0, encryptedWithPrefix, 0, 8);
                Buffer.BlockCopy(saltBytes, 0, encryptedWithPrefix, 8, saltBytes.Length);
                Buffer.BlockCopy(encrypted, 0, encryptedWithPrefix, saltBytes.Length + 8, encrypted.Length);

                return Convert.ToBase64String(encryptedWithPrefix);

            }
            /// <summary>
            /// Reads the salt from bytes 8-15 and treats everything after byte 15 as ciphertext;
            /// the first 8 bytes are skipped without checking the marker. Input shorter than 16
            /// decoded bytes gives a negative array size and throws.
            /// </summary>
            public String OpenSSLDecrypt(String encrypted, String passphrase)
            {
                byte[] actualContentBytes = Convert.FromBase64String(encrypted);

                byte[] saltBytes = new byte[8];
                byte[] encryptedBytes = new byte[actualContentBytes.Length - saltBytes.Length - 8];

                Buffer.BlockCopy(actualContentBytes, 8, saltBytes, 0, saltBytes.Length);
                Buffer.BlockCopy(actualContentBytes, saltBytes.Length + 8, encryptedBytes, 0, encryptedBytes.Length);

                byte[] key;
                byte[] iv;

                DeriveKeyAndIV(passphrase, saltBytes, out key, out iv);
                return DecryptStringFromBytesAes(encryptedBytes, key, iv);

            }
            /// <summary>
            /// Hashes with MD5 over the previous digest, the UTF-8 passphrase and the salt,
            /// appending each 16-byte digest until 48 bytes exist. The first round has no previous
            /// digest, so it hashes only passphrase plus salt. Bytes 0-31 become the AES-256 key
            /// and bytes 32-47 the IV, matching the single-iteration MD5 derivation OpenSSL enc
            /// uses with a salt.
            /// </summary>
            void DeriveKeyAndIV(string passphrase, byte[] salt, out byte[] key, out byte[] iv)
            {
                List<byte> hashList = new List<byte>(48);
                byte[] passphraseAsBytes = Encoding.UTF8.GetBytes(passphrase);
                byte[] hashResult = new byte[0];

                MD5 hasher = MD5.Create();
                bool hasEnough = false;
                while (!hasEnough)
                {
                    byte[] combined = new byte[hashResult.Length + passphraseAsBytes.Length + salt.Length];

                    Buffer.BlockCopy(hashResult, 0, combined, 0, hashResult.Length);
                    Buffer.BlockCopy(passphraseAsBytes, 0, combined, hashResult.Length, passphraseAsBytes.Length);
                    Buffer.BlockCopy(salt, 0, combined, hashResult.Length + passphraseAsBytes.Length, salt.Length);

                    hashResult = hasher.ComputeHash(combined);
                    hashList.AddRange(hashResult);
                    // Three rounds of 16 bytes reach exactly 48, which ends the loop.
                    if (hashList.Count >= 48)
                    {
                        hasEnough = true;
                    }

                }

                key = new byte[32];
                iv = new byte[16];

                hashList.CopyTo(0, key, 0, 32);
                hashList.CopyTo(32, iv, 0, 16);
                hasher.Clear();
                hasher = null;

            }
            /// <summary>
            /// Null or empty plaintext, key or IV throws ArgumentNullException. Padding stays at
            /// the managed default, PKCS7, so the output is a whole number of 16-byte blocks; the
            /// StreamWriter writes the text as UTF-8.
            /// </summary>
            byte[] EncryptStringToBytesAes(string plainText, byte[] key, byte[] iv)
            {
                if (plainText == null || plainText.Length <= 0)
                {
                    throw new ArgumentNullException("plainText");
                }
                if (key == null || key.Length == 0)
                {
                    throw new ArgumentNullException("key");
                }
                if (iv == null || iv.Length == 0)
                {
                    throw new ArgumentNullException("iv");
                }
                byte[] encrypted;

                RijndaelManaged rijAlg = null;
                try
                {
                    rijAlg = new RijndaelManaged();
                    rijAlg.Mode = CipherMode.CBC;
                    rijAlg.KeySize = 256;
                    rijAlg.BlockSize = 128;
                    rijAlg.Key = key;
                    rijAlg.IV = iv;


                    ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);


                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {

                                swEncrypt.Write(plainText);
                                swEncrypt.Flush();
                                // Closing the writer closes the CryptoStream, which writes the
                                // final padded block. ToArray is read only after this step, since
                                // before it the last block would be missing.
                                swEncrypt.Close();
                                encrypted = msEncrypt.ToArray();
                            }
                        }
                    }
                }
                finally
                {

                    if (rijAlg != null)
                    {
                        // Releases the algorithm object's resources whether encryption succeeded
                        // or threw.
                        rijAlg.Clear();
                    }
                }


                return encrypted;
            }
            /// <summary>
            /// Reverses EncryptStringToBytesAes with the same key, IV, CBC mode and default
            /// padding; a wrong passphrase gives a wrong key and usually a CryptographicException
            /// on bad padding. StreamReader decodes the plaintext as UTF-8 unless a byte order mark
            /// says otherwise.
            /// </summary>
            string DecryptStringFromBytesAes(byte[] cipherText, byte[] key, byte[] iv)
            {
                if (cipherText == null || cipherText.Length == 0)
                {
                    throw new ArgumentNullException("cipherText");
                }
                if (key == null || key.Length == 0)
                {
                    throw new ArgumentNullException("key");
                }
                if (iv == null || iv.Length == 0)
                {
                    throw new ArgumentNullException("iv");
                }
                RijndaelManaged rijAlg = null;
                string plaintext;
                try
                {

                    rijAlg = new RijndaelManaged();
                    rijAlg.Mode = CipherMode.CBC;
                    rijAlg.KeySize = 256;
                    rijAlg.BlockSize = 128;
                    rijAlg.Key = key;
                    rijAlg.IV = iv;

                    ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
                    using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                plaintext = srDecrypt.ReadToEnd();
                                srDecrypt.Close();
                            }
                        }
                    }

                }
                finally
                {

                    if (rijAlg != null)
                    {
                        rijAlg.Clear();
                    }
                }
                return plaintext;
            }

            #endregion
        }
}
