/*
 * Checks the settings read from the database, and two BAL helpers that decrypt with the pass code
 * stored there. PassCode is the plain form of the UTF-32-encoded PassCode setting.
 * ApprovalFlowTests uses it to encrypt and decrypt IDs, so it must change together with the seed.
 */
using SYSALIN.ApprovalCenterMiddleWare.BAL;
using SYSALIN.ApprovalCenterMiddleWare.Common.Core;
using SYSALIN.ApprovalCenterMiddleWare.DAL;
using Xunit;

namespace SYSALIN.ApprovalCenterMiddleWare.Tests
{
    /// <summary>
    /// Needs the stand-in database (stubs/database/start.sh) with its seed.
    /// </summary>
    public class DataLayerTests
    {
        internal const string PassCode = "Local#PassCode1";

        [Fact]
        public void AppConfigHoldsTheActiveSettingsOnly()
        {
            var config = ConfigManager.Instance.AppConfig;

            Assert.Equal(PassCode, Cryptography.Instance.DecodeFromUTF32(config["PassCode"]));
            Assert.Equal("20", config["SESSIONTIMEOUTINTERVAL"]);
            Assert.Equal("true", config["1IsSelectAllRequired"]);
            // Inactive settings such as LEGACYTOKENURL are left out of the dictionary.
            Assert.False(config.ContainsKey("LEGACYTOKENURL"));
        }

        [Fact]
        public void WebAPICredentialComesFromTheEncryptedUserName()
        {
            var bal = new ACMiddlewareBAL();

            var credential = bal.GetWebAPICredential(Cryptography.Instance.OpenSSLEncrypt("FentavioApprovals", PassCode));

            Assert.Equal("FentavioApprovals", credential.UserName);
            Assert.Equal("Approvals#Web1", credential.Password);
            // A user name encrypted under a different pass gives null rather than an exception.
            Assert.Null(bal.GetWebAPICredential(Cryptography.Instance.OpenSSLEncrypt("FentavioApprovals", "another pass")));
        }

        [Fact]
        public void EncryptedDataIsDecryptedWithThePassCode()
        {
            var bal = new ACMiddlewareBAL();

            Assert.Equal("42", bal.GetEncryptedData(Cryptography.Instance.OpenSSLEncrypt("42", PassCode)));
            // Input that is not Base64 gives null instead of throwing.
            Assert.Null(bal.GetEncryptedData("not base64"));
        }
    }
}
