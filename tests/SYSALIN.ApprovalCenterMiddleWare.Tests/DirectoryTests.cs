using SYSALIN.ApprovalCenterMiddleWare.BAL;
using SYSALIN.ApprovalCenterMiddleWare.Common.Core;
using Xunit;

namespace SYSALIN.ApprovalCenterMiddleWare.Tests
{
    /// <summary>
    /// Needs the stand-in directory (stubs/start.sh).
    /// </summary>
    public class DirectoryTests
    {
        [Fact]
        public void UserIsFoundByLogin()
        {
            EmployeeDetail user = LDAPBL.Instance.GetUserDetailsBySearch(new LDAPData(), "LDAP://127.0.0.1:13389", "svc-approvals", "svc-secret", "bjones");

            Assert.Equal("bjones", user.NTLoginID);
            Assert.Equal("Brian Jones", user.FullName);
            Assert.Equal("G1002", user.GGID);
            Assert.Equal("Male", user.Gender);
            Assert.Equal("asmith", user.ManagerNTLoginID);
            Assert.Equal("brian.jones@sysalin.example", user.EmailID);
            Assert.Equal("United Kingdom", user.Country);

            EmployeeDetail unknown = LDAPBL.Instance.GetUserDetailsBySearch(new LDAPData(), "LDAP://127.0.0.1:13389", "svc-approvals", "svc-secret", "nobody");
            Assert.Null(unknown.GGID);
            Assert.Null(unknown.FullName);
        }
    }
}
