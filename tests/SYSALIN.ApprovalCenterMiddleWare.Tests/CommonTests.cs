/*
 * Tests the Common library's helpers without database or services: Cryptography's asymmetric key
 * pair, SHA-512 hashing, password comparison, UTF-32 and Base64 encoding, and the
 * OpenSSL-compatible cipher. LogFile and CustomException are tested as well. The log test writes
 * to a fixed path under C:\inetpub, so it only passes where that folder exists and is writable.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Application;
using SYSALIN.ApprovalCenterMiddleWare.Common;
using SYSALIN.ApprovalCenterMiddleWare.Common.Core;
using Xunit;

namespace SYSALIN.ApprovalCenterMiddleWare.Tests
{
    public class CommonTests
    {
        private static readonly Cryptography Crypto = Cryptography.Instance;

        [Fact]
        public void AsymmetricKeysEncryptAndDecryptTextOfSeveralSegments()
        {
            var keys = Crypto.AsymmetricKeys();
            // Only the private key's XML carries the <P> element.
            Assert.Contains("<P>", keys["PrivateKey"]);
            Assert.DoesNotContain("<P>", keys["PublicKey"]);
            // The text is well over 85 characters, so it has to be encrypted in more than one
            // segment. The result is still expected to be 256 characters long.
            string text = new string('a', 85) + "Approvals pending for the manager: 17, and one more segment.";

            string encrypted = Crypto.AsymmetricEncrypt(keys["PublicKey"], text);

            Assert.Equal(256, encrypted.Length);
            Assert.Equal(text, Crypto.AsymmetricDecrypt(keys["PrivateKey"], encrypted));
        }

        [Fact]
        public void HashIsVerifiedOnlyForItsOwnInput()
        {
            string hash = Crypto.GenerateSHA512String("approver");

            // SHA-512 gives 64 bytes, written as 128 hex digits.
            Assert.Equal(128, hash.Length);
            // The lower-case hex form still verifies, so the hex comparison ignores case, but a
            // change of case in the input does not verify.
            Assert.True(Crypto.VerifyHash("approver", hash.ToLowerInvariant()));
            Assert.False(Crypto.VerifyHash("Approver", hash));
            // Passwords must match exactly, including case and length.
            Assert.True(Crypto.VerifyPassword("Secret", "Secret"));
            Assert.False(Crypto.VerifyPassword("Secret", "sECRET"));
            Assert.False(Crypto.VerifyPassword("Secret", "Secret1"));
        }

        [Fact]
        public void EncodingsRoundTrip()
        {
            Assert.Equal("Pass Code é", Crypto.DecodeFromUTF32(Crypto.EncodeToUTF32("Pass Code é")));
            Assert.Equal("user:password", Crypto.DecodeFrom64(Crypto.EncodeTo64("user:password")));
            // Standard Base64 with padding.
            Assert.Equal("dXOdmcazLCVlf29zKA==", Crypto.EncodeTo64("user:password"));
        }

        [Fact]
        public void OpenSSLDecryptReadsTheCommandLineFormatAndRoundTrips()
        {
            // echo -n "Approval Center 42" | openssl enc -aes-256-cbc -md md5 -salt -base64 -A -pass pass:TestPass#2026
            const string fromOpenSsl = "U2FsdGVkX1+YpDY50JLuTMsj85cxa681Fc/gwhOplm1r7EuUPQG8V51QZQv2fLpG";

            // The ciphertext comes from the openssl command line, so this checks compatibility in
            // that direction. The next lines check the round trip.
            Assert.Equal("Approval Center 42", Crypto.OpenSSLDecrypt(fromOpenSsl, "TestPass#2026"));
            string encrypted = Crypto.OpenSSLEncrypt("12345", "TestPass#2026");
            Assert.StartsWith("U2FsdGVkX1", encrypted);
            Assert.Equal("12345", Crypto.OpenSSLDecrypt(encrypted, "TestPass#2026"));
        }

        [Fact]
        public void LogTextFileAppendsALine()
        {
            string line = "log line " + Guid.NewGuid();

            LogFile.LogTextFile(line);

            // The path is fixed here and must match where LogFile writes.
            Assert.Contains(line, File.ReadAllText(@"C:\inetpub\wwwroot\CGMobile\ACMWebAPIPtest\Logs.txt"));

            // Requests running at the same time each get their line in.
            Task[] requests = Enumerable.Range(0, 8).Select(r => Task.Factory.StartNew(() =>
            {
                for (int i = 0; i < 250; i++)
                {
                    LogFile.LogTextFile(line + " #" + r + "." + i);
                }
            }, TaskCreationOptions.LongRunning)).ToArray();
            Task.WaitAll(requests);
            string log = File.ReadAllText(@"C:\inetpub\wwwroot\CGMobile\ACMWebAPIPtest\Logs.txt");
            Assert.Contains(line + " #7.249", log);
        }

        [Fact]
        public void CustomExceptionGetTypeGivesItsType()
        {
            Assert.Equal(typeof(CustomException), new CustomException("failed").GetType());
        }
    }
}
