using System;
using SYSALIN.ApprovalCenterMiddleWare.Common.Core;

namespace SYSALIN.ApprovalCenterMiddleWare.BAL
{
    /// <summary>
    /// Business entry to the directory lookup: hands the search to the LDAPData it is given and
    /// disposes that object afterwards.
    /// </summary>
    public sealed class LDAPBL
    {
        private static readonly Lazy<LDAPBL> lazy = new Lazy<LDAPBL>(() => new LDAPBL());
        public static LDAPBL Instance => lazy.Value;
        private LDAPBL() { }

        public EmployeeDetail GetUserDetailsBySearch(LDAPData ldapData, string serverName, string serviceUserName, string servicePWD, string searchString)
        {
            using (ldapData)
            {
                return ldapData.GetUserDetailsBySearch(serverName, serviceUserName, servicePWD, searchString);
            }
        }
    }
}
