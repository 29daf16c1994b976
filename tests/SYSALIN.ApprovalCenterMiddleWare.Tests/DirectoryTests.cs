/*
 * Tests search the directory through LDAPBL with empty credentials against a local server on port
 * 13389, then check the EmployeeDetail fields mapped from the matching entry.
 */
using SYSALIN.ApprovalCenterMiddleWare.BAL;
using SYSALIN.ApprovalCenterMiddleWare.Common.Core;
using Xunit;

namespace SYSALIN.ApprovalCenterMiddleWare.Tests
{
    /// <summary>
    /// Needs the stand-in directory (stubs/start.sh), read anonymously as the seed's settings do.
    /// </summary>
    public class DirectoryTests
    {
        private static EmployeeDetail Search(string searchString)
        {
            // A new LDAPData is passed on each call because GetUserDetailsBySearch disposes the
            // one it receives.
            return LDAPBL.Instance.GetUserDetailsBySearch(new LDAPData(), "LDAP://127.0.0.1:13389/dc=sysalin,dc=example", "", "", searchString);
        }

        [Fact]
        public void UserIsFoundByLogin()
        {
            EmployeeDetail user = Search("bjones");

            Assert.Equal("bjones", user.NTLoginID);
            Assert.Equal("Brian Jones", user.FullName);
            Assert.Equal("G1002", user.GGID);
            Assert.Equal("Male", user.Gender);
            Assert.Equal("asmith", user.ManagerNTLoginID);
            Assert.Equal("brian.jones@sysalin.example", user.EmailID);
            Assert.Equal("United Kingdom", user.Country);

            // When nothing matches, the result is expected to be a non-null detail whose fields
            // stay null.
            EmployeeDetail unknown = Search("nobody");
            Assert.Null(unknown.GGID);
            Assert.Null(unknown.FullName);
        }

        [Fact]
        public void OneUserIsReadWhenSeveralMatch()
        {
            // "asmith" also matches the mail of asmithers, who comes later and has no mobile.
            EmployeeDetail user = Search("asmith");

            // The first matching entry, asmith's, is expected to be read, not the later asmithers
            // entry.
            Assert.Equal("Alice Smith", user.FullName);
            Assert.Equal("+91 90000 01001", user.Mobile);
        }
    }
}
