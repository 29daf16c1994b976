/*
 * Drives ACMiddlewareBAL through the approval flow against the running database and HTTP services,
 * and checks its ResponseData against the seeded data. Each test first logs in with a token
 * through GenerateSession, which opens a session row. It then builds the request entity from the
 * returned encrypted session ID and the same token. Session and application IDs travel encrypted
 * with the configured pass code, so the helpers encrypt and decrypt with DataLayerTests.PassCode.
 * QueryScalar reads or changes session rows directly through the DAL's database. All tests share
 * the running services, so a submit changes what later calls see.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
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
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own BAL.
        /// </summary>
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

        /// <summary>
        /// The BAL hands out session and application IDs as OpenSSL-format ciphertext under the
        /// configured pass code, which PassCode must match.
        /// </summary>
        private static string Decrypt(string value)
        {
            return Cryptography.Instance.OpenSSLDecrypt(value, DataLayerTests.PassCode);
        }

        /// <summary>
        /// Builds the encrypted AppID the BAL expects from a plain number. For example, AppID(2)
        /// selects Travel, whose decrypted AppID is "2" in the listing test.
        /// </summary>
        private static string AppID(int appID)
        {
            return Cryptography.Instance.OpenSSLEncrypt(Convert.ToString(appID), DataLayerTests.PassCode);
        }

        /// <summary>
        /// Works for any BaseInfo-derived request type. ErrorID is not checked, so after a failed
        /// login Tuple is null and reading SessioID throws.
        /// </summary>
        private T Login<T>(string token) where T : BaseInfo, new()
        {
            var user = (UserDetails)bal.GenerateSession(token).Tuple;
            return new T { SessionID = user.SessioID, Token = token };
        }

        /// <summary>
        /// Success is judged by the Message text "Successful" rather than by ErrorID.
        /// </summary>
        private List<AppDetail> Applications(string token)
        {
            ResponseData response = bal.GetApplicationDetails(Login<BaseInfo>(token));
            Assert.Equal("Successful", response.Message);
            return (List<AppDetail>)response.Tuple;
        }

        [Fact]
        public void GenerateSessionOpensASessionForTheTokensLogin()
        {
            ResponseData response = bal.GenerateSession("token-asmith");

            Assert.Equal(1, response.ErrorID);
            Assert.Equal("token-asmith", response.Token);
            var user = Assert.IsType<UserDetails>(response.Tuple);
            Assert.Equal("Alice Smith", user.EmpName);
            // SessioID decrypts to the numeric ID of the session row, and that row must hold the
            // token's login name.
            long sessionID = Convert.ToInt64(Decrypt(user.SessioID));
            Assert.Equal("asmith", QueryScalar("SELECT LoginID FROM tblAC_Session WHERE ID = @ID", sessionID));

            ResponseData unknown = bal.GenerateSession("token-unknown");
            // An unknown token gives ErrorID 500 and no user object.
            Assert.Equal(500, unknown.ErrorID);
            Assert.Null(unknown.Tuple);
        }

        [Fact]
        public void ApplicationsListTheActiveOnesWithTheApproversPendingCount()
        {
            List<AppDetail> applications = Applications("token-asmith");

            // The order is fixed: Leave first, Travel second. That is why applications[1] is
            // Travel.
            Assert.Equal(new[] { "Leave", "Travel" }, applications.Select(a => a.AppName));
            AppDetail travel = applications[1];
            Assert.Equal("2", Decrypt(travel.AppID));
            Assert.Equal("travel.png", travel.AppIcon);
            Assert.Equal("Alice Smith", travel.EmpName);
            // RquestCount is a string. "3" is asmith's seeded pending count at Travel, so it
            // changes if another test decides Travel requests for asmith.
            Assert.Equal("3", travel.RquestCount);
        }

        [Fact]
        public void ApplicationWhoseWebAPIDoesNotAnswerCodeOneIsLeftOut()
        {
            // For bjones, Travel is missing because its Web API answers with a Code other than 1
            // for that approver.
            Assert.Equal(new[] { "Leave" }, Applications("token-bjones").Select(a => a.AppName));
        }

        [Fact]
        public void UIConfigurationGivesTheApplicationsFlags()
        {
            var request = Login<AppBaseInfo>("token-asmith");
            request.AppID = AppID(1);

            ResponseData response = bal.GetUIConfiguration(request);

            Assert.Equal(1, response.ErrorID);
            // Tuple is a JObject of flags. The expected values match settings such as
            // 1IsSelectAllRequired, checked in DataLayerTests.
            var flags = (JObject)response.Tuple;
            Assert.True((bool)flags["IsSelectAllRequired"]);
            Assert.True((bool)flags["IsGroupingRequired"]);
            Assert.False((bool)flags["IsFloatingButtonRequired"]);
            Assert.True((bool)flags["IsMoreDetailsRequired"]);
        }

        [Fact]
        public void ApprovalRequestsComeBackByEmployeeWithEveryRequest()
        {
            var request = Login<AppBaseInfo>("token-asmith");
            request.AppID = AppID(2);

            ResponseData response = bal.GetApprovalRequests(request);

            Assert.Equal(1, response.ErrorID);
            var employees = (List<EmpRequestData>)response.Tuple;
            // Requests come grouped by employee email. dev.patel's group holds 301 and 302 in that
            // order.
            EmpRequestData dev = employees.Single(e => e.EmpEmailID == "dev.patel@sysalin.example");
            Assert.Equal(new[] { "301", "302" }, dev.Attributes.Select(a => a.RequestID));
            List<ControlData> fields = dev.Attributes[1].RequestData;
            Assert.Equal(new[] { "Destination", "Travel Date", "Estimated Cost" }, fields.Select(f => f.FieldName));
            Assert.Equal(new[] { "Label", "DateLabel", "CurrencyLabel" }, fields.Select(f => f.FieldType));
            // FieldValue is typed object, hence the object array.
            Assert.Equal(new object[] { "Berlin", "2027-02-02", "1800" }, fields.Select(f => f.FieldValue));
        }

        [Fact]
        public void ApprovalRequestDetailsGiveOneRequest()
        {
            var request = Login<AppDetailBaseInfo>("token-asmith");
            request.AppID = AppID(2);
            request.RequestID = "303";

            ResponseData response = bal.GetApprovalRequestDetails(request);

            Assert.Equal(1, response.ErrorID);
            // Details come back as a single EmpRequestData holding exactly one attribute, not as a
            // list.
            var details = (EmpRequestData)response.Tuple;
            Assert.Equal("carol.wong@sysalin.example", details.EmpEmailID);
            AppControlData attribute = Assert.Single(details.Attributes);
            Assert.Equal("303", attribute.RequestID);
            Assert.Equal(new[] { "Destination", "Travel Date", "Estimated Cost" }, attribute.RequestData.Select(f => f.FieldName));
            Assert.Equal("2027-03-09", attribute.RequestData[1].FieldValue);
        }

        [Fact]
        public void SubmitRecordsOneDecisionForSeveralRequests()
        {
            // Uses bjones and app 1, so asmith's Travel count checked above stays untouched.
            var request = Login<SubmitAppDetailBaseInfo>("token-bjones");
            request.AppID = AppID(1);
            var pending = (List<EmpRequestData>)bal.GetApprovalRequests(request).Tuple;
            // Single throws if bjones has pending requests from more than one employee. Each run
            // uses up two pending requests until the services restart, because the services keep
            // decisions in memory.
            List<string> requestIDs = pending.Single().Attributes.Take(2).Select(a => a.RequestID).ToList();
            // The count is read before the submit and must fall by exactly 2 afterwards.
            int before = Convert.ToInt32(Applications("token-bjones")[0].RquestCount);
            request.RequestIDs = requestIDs;
            request.Decision = 1;

            ResponseData response = bal.SubmitApprovalRequests(request);

            Assert.Equal(1, response.ErrorID);
            var result = (ApprovalResultData)response.Tuple;
            // An overall Result of 1 means the requests were done. GGID is the approver ID that
            // the service echoes back.
            Assert.Equal(1, result.Result);
            Assert.Equal("G1002", result.GGID);
            Assert.Equal(requestIDs, result.ResultData.Select(d => d.RequestID));
            Assert.Equal(before - 2, Convert.ToInt32(Applications("token-bjones")[0].RquestCount));

            // Decided already: each request is reported as not done, the later one as well.
            var again = (ApprovalResultData)bal.SubmitApprovalRequests(request).Tuple;
            // Submitting the same IDs again gives an overall 0. Each entry is 0, and the IDs come
            // back in the order sent.
            Assert.Equal(0, again.Result);
            Assert.Equal(requestIDs, again.ResultData.Select(d => d.RequestID));
            Assert.Equal(new[] { 0, 0 }, again.ResultData.Select(d => d.Result));
        }

        [Fact]
        public void SessionOfAnotherLoginOrPastItsTimeOutGetsNoSuccessfulAnswer()
        {
            // The session is opened for asmith but sent with bjones's token. A session must belong
            // to the token's login, so the call is refused.
            var otherLogin = Login<BaseInfo>("token-asmith");
            otherLogin.Token = "token-bjones";
            ResponseData refused = bal.GetApplicationDetails(otherLogin);
            Assert.NotEqual("Successful", refused.Message);
            Assert.Equal(500, refused.ErrorID);
            Assert.Equal(500, bal.GetUIConfiguration(new AppBaseInfo { SessionID = otherLogin.SessionID, Token = otherLogin.Token, AppID = AppID(1) }).ErrorID);

            var expired = Login<BaseInfo>("token-asmith");
            // Moves LastActivity back 21 minutes, past the 20-minute SESSIONTIMEOUTINTERVAL that
            // DataLayerTests expects in the config.
            QueryScalar("UPDATE tblAC_Session SET LastActivity = LastActivity - INTERVAL 21 MINUTE WHERE ID = @ID", Convert.ToInt64(Decrypt(expired.SessionID)));
            ResponseData timedOut = bal.GetApplicationDetails(expired);
            Assert.NotEqual("Successful", timedOut.Message);
            Assert.Equal(500, timedOut.ErrorID);
        }
    }
}
