using System;
using System.Data;
using SYSALIN.ApprovalCenterMiddleWare.BAL;
using SYSALIN.ApprovalCenterMiddleWare.Common.Core;
using SYSALIN.ApprovalCenterMiddleWare.Common.Entities;
using SYSALIN.ApprovalCenterMiddleWare.DAL;
using Xunit;

namespace SYSALIN.ApprovalCenterMiddleWare.Tests
{
    /// <summary>
    /// Needs all stand-ins (stubs/start.sh). Tokens and data: stubs/Services/data.json.
    /// </summary>
    public class ApprovalFlowTests
    {
        private readonly ACMiddlewareBAL bal = new ACMiddlewareBAL();

        private static object QueryScalar(string sql, long id)
        {
            using (ACMiddlewareDAL dal = new ACMiddlewareDAL())
            {
                var command = dal.DefaultDB.GetSqlStringCommand(sql);
                dal.DefaultDB.AddInParameter(command, "@ID", DbType.Int64, id);
                return dal.DefaultDB.ExecuteScalar(command);
            }
        }

        private static string Decrypt(string value)
        {
            return Cryptography.Instance.OpenSSLDecrypt(value, DataLayerTests.PassCode);
        }

        [Fact]
        public void GenerateSessionOpensASessionForTheTokensLogin()
        {
            ResponseData response = bal.GenerateSession("token-asmith");

            Assert.Equal(1, response.ErrorID);
            Assert.Equal("token-asmith", response.Token);
            var user = Assert.IsType<UserDetails>(response.Tuple);
            Assert.Equal("Alice Smith", user.EmpName);
            long sessionID = Convert.ToInt64(Decrypt(user.SessioID));
            Assert.Equal("asmith", QueryScalar("SELECT LoginID FROM tblAC_Session WHERE ID = @ID", sessionID));

            ResponseData unknown = bal.GenerateSession("token-unknown");
            Assert.Equal(500, unknown.ErrorID);
            Assert.Null(unknown.Tuple);
        }
    }
}
