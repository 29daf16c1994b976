/*
 * Connects an approval front end to per-application web APIs, using stored procedures for
 * sessions, application lists and field mappings, and encrypted configuration values for
 * credentials and IDs. Application IDs go out to callers encrypted and come back in encrypted;
 * each public request method decrypts the ID first. It then reads the target URL and field layout
 * through spAC_GetMethodDetails and builds a JSON body with ConvertToJObject. GetPOSTResponse
 * posts that body, and the method maps the reply into entity objects, renaming fields and choosing
 * display controls from GetAppControls. Every method catches its own exceptions and returns a
 * sentinel such as null, "-500" or an error dictionary instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Text;
using SYSALIN.ApprovalCenterMiddleWare.Common;
using SYSALIN.ApprovalCenterMiddleWare.Common.Core;
using SYSALIN.ApprovalCenterMiddleWare.Common.Entities;
using SYSALIN.ApprovalCenterMiddleWare.DAL.Base;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SYSALIN.ApprovalCenterMiddleWare.DAL
{
    /// <summary>
    /// This class contains all the DataAccess Logic related to Approval Center middleware.
    /// </summary>
    public class ACMiddlewareDAL : BaseDAL
    {
        /// <summary>
        /// This method is used power the Login.
        /// </summary>
        /// <param name="ntLoginID"></param>
        /// <param name="tokenID"></param>
        /// <param name="logInDateTime"></param>
        /// <returns>Encrypted SessionID</returns>
        public string GenerateSession(string ntLoginID, string tokenID, DateTime logInDateTime)
        {
            // "-500" is the failure sentinel; callers get it whenever the procedure call throws.
            string sessionID = "-500";

            try
            {
                // spAC_GenerateSession records the login and returns the session value as a single
                // scalar, which is returned as it comes back.
                DbCommand command = this.DefaultDB.GetStoredProcCommand("spAC_GenerateSession");
                this.DefaultDB.AddInParameter(command, "@NTLoginID", DbType.String, ntLoginID);
                this.DefaultDB.AddInParameter(command, "@TokenID", DbType.String, tokenID);
                this.DefaultDB.AddInParameter(command, "@LogInDateTime", DbType.DateTime, logInDateTime);
                // Convert.ToString on a null or DBNull scalar gives an empty string, so an empty
                // result means the procedure returned nothing rather than that it failed.
                sessionID = Convert.ToString(this.DefaultDB.ExecuteScalar(command));
            }
            catch (Exception)
            {
                // Any database or connection error collapses into the same sentinel, so the caller
                // cannot tell failure causes apart.
                sessionID = "-500";
            }

            return sessionID;
        }

        /// <summary>
        /// Checks whether the user is a valid SSO user and whether the user has required access to the application.
        /// </summary>
        /// <param name="token"></param>
        /// <returns>Checks whether the user has active session in the middleware and has access to the application.</returns>
        public Dictionary<string, object> IsValidToken(string sessionID, string token)
        {
            // To hold the result.
            Dictionary<string, object> result = new Dictionary<string, object>();

            // The token is checked remotely first, and the local session check runs only once the
            // remote call has filled result with an NTLoginID.
            try
            {
                // Calls the Token Validation WEB API to check whether the token is valid or not.
                using (WebClient webClient = new WebClient())
                {
                    // The token web API receives a JSON body, so the content type is set before
                    // the upload.
                    webClient.Headers["Content-type"] = "application/json; charset=utf-8";
                    // Credentials are read from the USERNAME and PASSWORD config keys and joined
                    // as user:password for HTTP Basic authentication, then Base64-encoded with the
                    // system default encoding on the next line.
                    string credentials = ConfigManager.Instance.AppConfig["USERNAME"] + ":" + ConfigManager.Instance.AppConfig["PASSWORD"];
                    credentials = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(credentials));
                    webClient.Headers.Add("Authorization", "Basic " + credentials);
                    // Serializing a plain string gives a quoted JSON string literal, so the body
                    // is the token in quotes rather than an object.
                    string serializedData = JsonConvert.SerializeObject(token);
                    // The response replaces the empty dictionary, so every key the token service
                    // returns, such as IsValid or NTLoginID, goes straight back to the caller.
                    result = JsonConvert.DeserializeObject<Dictionary<string, object>>(webClient.UploadString(ConfigManager.Instance.AppConfig["ISVALIDTOKEN"], "POST", serializedData));
                }

                // Calls the session management procedure to check app session status, unless the request is for session generation.
                if (!sessionID.Equals("GenerateSession"))
                {
                    // The literal "GenerateSession" works as a marker that skips the session
                    // check, since no session exists yet during login. Otherwise the session
                    // status string from SessionManagement is added under "SessionManagement",
                    // using the NTLoginID the token service returned; a reply without that key
                    // throws KeyNotFoundException and lands in the catch.
                    result.Add("SessionManagement", this.SessionManagement(sessionID, Convert.ToString(result["NTLoginID"]), token, false));
                }
            }
            catch (Exception)
            {
                // Each of the three error keys is overwritten if present and added if not, so the
                // dictionary keeps any fields the token service already returned while always
                // ending with ErrorID "500", IsValid "false" and the generic message.
                if (result.ContainsKey("ErrorID"))
                {
                    result["ErrorID"] = "500";
                }
                else
                {
                    result.Add("ErrorID", "500");
                }

                if (result.ContainsKey("IsValid"))
                {
                    result["IsValid"] = "false";
                }
                else
                {
                    result.Add("IsValid", "false");
                }

                if (result.ContainsKey("ErrorMessage"))
                {
                    result["ErrorMessage"] = "Currently unable to process your request. Please try again.";
                }
                else
                {
                    result.Add("ErrorMessage", "Currently unable to process your request. Please try again.");
                }
            }

            return result;
        }

        /// <summary>
        /// This function is used to fetch the credentials for calling the WebAPIs hosted by Customer.
        /// </summary>
        /// <param name="userName">Encrypted String</param>
        /// <returns>Username and password of the Customer WEBAPI</returns>
        public NetworkCredential GetWebAPICredential(string userName)
        {
            // Stays null when decryption or the configuration lookup fails, which is the caller's
            // signal that no credential is available.
            NetworkCredential networkCredential = null;

            try
            {
                // Getting the decryption passcode from config file.
                string passCode = Cryptography.Instance.DecodeFromUTF32(ConfigManager.Instance.AppConfig["PassCode"]);
                // The userName argument arrives encrypted; it is decrypted with the shared
                // passcode from the PassCode config entry.
                string decryptedUserName = Cryptography.Instance.OpenSSLDecrypt(userName, passCode);
                networkCredential = new NetworkCredential();
                networkCredential.UserName = decryptedUserName;
                // The password config key is the decrypted user name with "Fentavio" replaced by
                // "SYSALIN.", e.g. "FentavioApp" gives "SYSALIN.App".
                networkCredential.Password = Cryptography.Instance.DecodeFromUTF32(ConfigManager.Instance.AppConfig[decryptedUserName.Replace("Fentavio", "SYSALIN.")]);
            }
            catch
            {
                // Any failure, including a missing config key or a bad ciphertext, gives null
                // instead of a partially filled credential.
                networkCredential = null;
            }

            return networkCredential;
        }

        /// <summary>
        /// Fetches the decrypted value of any encrypted data.
        /// </summary>
        /// <param name="input">Encrypted data.</param>
        /// <returns>Decrypted data.</returns>
        public string GetEncryptedData(string input)
        {
            // Despite the method's name it returns the decrypted form of input. The result is the
            // plain text on success and null, not this empty string, on any failure.
            string data = string.Empty;

            try
            {
                // Getting the decryption passcode from config file.
                string passCode = Cryptography.Instance.DecodeFromUTF32(ConfigManager.Instance.AppConfig["PassCode"]);
                data = Cryptography.Instance.OpenSSLDecrypt(input, passCode);
            }
            catch (Exception)
            {
                // Callers must check for null, because a decryption error gives null rather than
                // an empty string.
                data = null;
            }

            return data;
        }

        #region Private DAL Methods

        /// <summary>
        /// Session management. Creation, Validation and Termination.
        /// </summary>
        /// <param name="sessionID">Encrypted SessionID</param>
        /// <param name="ntLoginID">Decrypted NT Login ID</param>
        /// <param name="tokenID">Encrypted Token ID</param>
        /// <param name="isSignOut">True / False</param>
        /// <returns></returns>
        internal string SessionManagement(string sessionID, string ntLoginID, string tokenID, bool isSignOut)
        {
            // Holds whatever status text spAC_SessionManagement returns, or the fixed error text
            // below.
            string status = string.Empty;

            try
            {
                // The encrypted session ID is decrypted with the PassCode secret and parsed as a
                // 64-bit number; text that does not parse as a long throws and gives the error
                // status.
                long sessionKey = Convert.ToInt64(Cryptography.Instance.OpenSSLDecrypt(sessionID, Cryptography.Instance.DecodeFromUTF32(ConfigManager.Instance.AppConfig["PassCode"])));

                DbCommand command = this.DefaultDB.GetStoredProcCommand("spAC_SessionManagement");
                this.DefaultDB.AddInParameter(command, "@SessionID", DbType.Int64, sessionKey);
                this.DefaultDB.AddInParameter(command, "@NTLoginID", DbType.String, ntLoginID);
                this.DefaultDB.AddInParameter(command, "@TokenID", DbType.String, tokenID);
                // The timeout interval comes from SESSIONTIMEOUTINTERVAL and must fit in a 16-bit
                // integer, so a value above 32767 or a non-numeric value makes Convert.ToInt16
                // throw and the method returns the error status.
                this.DefaultDB.AddInParameter(command, "@TimeOutInterval", DbType.Int16, Convert.ToInt16(ConfigManager.Instance.AppConfig["SESSIONTIMEOUTINTERVAL"]));
                // The current local server time is sent as the activity time, so each validation
                // call passes a fresh time to the procedure along with the timeout interval.
                this.DefaultDB.AddInParameter(command, "@LogInDateTime", DbType.DateTime, DateTime.Now);
                this.DefaultDB.AddInParameter(command, "@IsSignOut", DbType.String, isSignOut);
                status = Convert.ToString(this.DefaultDB.ExecuteScalar(command));
            }
            catch (Exception)
            {
                // This literal is the only failure marker callers can check, so it has to be
                // compared exactly as written.
                status = "Error Recived";
            }

            return status;
        }

        /// <summary>
        /// To fetch all the application details.
        /// </summary>
        /// <param name="GGID"></param>
        /// <param name="empName"></param>
        /// <returns>List of application details.</returns>
        public List<AppDetail> GetApplicationDetails(string GGID, string empName)
        {
            // Stays null when spAC_GetActiveApplication returns no rows, so callers get null
            // rather than an empty list in that case.
            List<AppDetail> appDetails = null;

            try
            {
                // spAC_GetActiveApplication takes no parameters; the GGID is used only for the
                // per-application count calls below.
                DbCommand command = this.DefaultDB.GetStoredProcCommand("spAC_GetActiveApplication");
                using (DataSet results = this.DefaultDB.ExecuteDataSet(command))
                {
                    // The first result table holds one row per active application with AppID,
                    // AppName and AppIcon columns.
                    if (results != null && results.Tables[0].Rows.Count > 0)
                    {
                        appDetails = new List<AppDetail>();
                        // The passcode is decoded once, outside the loop, and reused to encrypt
                        // every AppID sent back to the caller.
                        string passCode = Cryptography.Instance.DecodeFromUTF32(ConfigManager.Instance.AppConfig["PassCode"]);
                        foreach (DataRow appDetail in results.Tables[0].Rows)
                        {
                            int appID = Convert.ToInt32(appDetail["AppID"]);
                            // Each application gets its own remote call through GetRequestCount,
                            // so n active applications cost n spAC_GetMethodDetails lookups and n
                            // HTTP POSTs in sequence.
                            object count = this.GetRequestCount(appID, "GetApprovalRequestCount", GGID);
                            // An application whose count call fails or returns a non-1 Code gets a
                            // null count and is left out of the list, so the caller sees only
                            // applications that answered.
                            if (count != null)
                            {
                                appDetails.Add(new AppDetail()
                                {
                                    AppID = Cryptography.Instance.OpenSSLEncrypt(Convert.ToString(appID), passCode),
                                    AppName = Convert.ToString(appDetail["AppName"]),
                                    AppIcon = Convert.ToString(appDetail["AppIcon"]),
                                    EmpName = empName,
                                    RquestCount = count
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure drops the whole list, including applications already added, and
                // returns null.
                appDetails = null;
            }

            return appDetails;
        }

        /// <summary>
        /// To fetch the UI configuration for customized implementations.
        /// </summary>
        /// <param name="appID">Application ID</param>
        /// <returns>UI flags.</returns>
        public object GetUIConfiguration(string appID, string GGID)
        {
            // Returns a JObject of four boolean flags, or null if any step fails.
            object result = null;

            try
            {
                // Getting the decryption passcode from config file.
                string passCode = Cryptography.Instance.DecodeFromUTF32(ConfigManager.Instance.AppConfig["PassCode"]);
                // The decrypted ID becomes the prefix of every config key below; for example,
                // decrypted ID "7" reads keys such as "7IsSelectAllRequired".
                appID = Cryptography.Instance.OpenSSLDecrypt(appID, passCode);
                // The result is a JObject, so it serializes as a flat JSON object of the four
                // flags. The Add calls are made through dynamic because result is typed as object.
                result = new JObject();
                ((dynamic)result).Add("IsSelectAllRequired", Convert.ToBoolean(ConfigManager.Instance.AppConfig[appID + "IsSelectAllRequired"]));
                ((dynamic)result).Add("IsGroupingRequired", Convert.ToBoolean(ConfigManager.Instance.AppConfig[appID + "IsGroupingRequired"]));
                ((dynamic)result).Add("IsFloatingButtonRequired", Convert.ToBoolean(ConfigManager.Instance.AppConfig[appID + "IsFloatingButtonRequired"]));
                ((dynamic)result).Add("IsMoreDetailsRequired", Convert.ToBoolean(ConfigManager.Instance.AppConfig[appID + "IsMoreDetailsRequired"]));
            }
            catch (Exception)
            {
                // A config value that Convert.ToBoolean cannot parse, or a failed decryption,
                // discards all four flags and returns null.
                result = null;
            }

            return result;
        }

        /// <summary>
        /// To fetch all the WebAPIs for Approval Requests functionalities such as FetchApprovalRequests, FetchApprovalRequestDetails, SubmitApprovalRequests from the DB and invoke them.
        /// </summary>
        /// <param name="appID">Application ID</param>
        /// <param name="GGID">Requestor GGID</param>
        /// <returns>List of approval requests.</returns>
        public object GetApprovalRequests(string appID, string GGID)
        {
            // Ends as a List of EmpRequestData for a Code 1 reply and null for every other
            // outcome.
            object result = null;

            try
            {
                // Getting the decryption passcode from config file.
                string passCode = Cryptography.Instance.DecodeFromUTF32(ConfigManager.Instance.AppConfig["PassCode"]);
                // Decryption has to happen first, because the plain numeric ID feeds the stored
                // procedure, the config keys for authentication, and GetAppControls.
                appID = Cryptography.Instance.OpenSSLDecrypt(appID, passCode);

                // spAC_GetMethodDetails returns two tables: Tables[0] holds the MethodURL for the
                // named method, and Tables[1] holds field-layout rows with Direction, Level,
                // AppObjName, ObjName, ParentName and DataType columns.
                DbCommand command = this.DefaultDB.GetStoredProcCommand("spAC_GetMethodDetails");
                this.DefaultDB.AddInParameter(command, "@AppID", DbType.Int32, appID);
                this.DefaultDB.AddInParameter(command, "@MethodName", DbType.String, "GetApprovalRequests");
                using (DataSet results = this.DefaultDB.ExecuteDataSet(command))
                {
                    // Direction 3 rows describe the request body. They are sorted by Level so that
                    // ConvertToJObject meets the Level 0 root row before any Level 1 row that adds
                    // to it. CopyToDataTable throws when no Direction 3 rows exist, and the method
                    // then returns null.
                    DataTable fetchApprovalRequests = (from DataRow x in results.Tables[1].Rows.Cast<DataRow>().ToList().Where(x => Convert.ToInt32(x["Direction"]) == 3) select x).OrderBy(x => x["Level"]).CopyToDataTable();
                    Dictionary<string, object> inPutData = new Dictionary<string, object>();
                    inPutData.Add("GGID", GGID);

                    // GetPOSTResponse returns either the response text or an Exception object. In
                    // the second case Convert.ToString gives the exception text, JObject.Parse
                    // throws on it, and the outer catch returns null.
                    JObject response = JObject.Parse(Convert.ToString(this.GetPOSTResponse(Convert.ToInt32(appID), Convert.ToString(results.Tables[0].Rows[0]["MethodURL"]), fetchApprovalRequests, inPutData)));
                    if (response != null)
                    {
                        // The reply must have a top-level "Code" property. First() throws if it is
                        // missing, which ends in null. Only Code 1 is treated as success.
                        int Code = (from JProperty x in response.Properties() where x.Name == "Code" select x).First().Value.Value<int>();
                        switch (Code)
                        {
                            case 1:
                                List<EmpRequestData> empRequestDataList = new List<EmpRequestData>();
                                // The first Children() call goes from the "result" property to its
                                // value, and the second goes to that value's items. Each item is
                                // one employee entry with EmpEmailID and Attributes.
                                JToken[] respData = (from JProperty x in response.Properties() where x.Name == "result" select x).First().Children().Children().ToArray();
                                // The control map is fetched once per call and shared by every
                                // field. If it comes back null, the first lookup throws and the
                                // whole method returns null.
                                Dictionary<string, string> appControls = this.GetAppControls(appID);
                                foreach (JToken respDetail in respData)
                                {
                                    EmpRequestData empRequestData = new EmpRequestData();
                                    List<AppControlData> lstControlData = new List<AppControlData>();
                                    // Each employee entry gets its own EmpRequestData, so the
                                    // returned list has one element per entry in "result".
                                    empRequestData.EmpEmailID = respDetail.Value<string>("EmpEmailID");

                                    JToken attributesToken = respDetail.Value<JToken>("Attributes");

                                    // One AppControlData is made per attribute and added to the
                                    // employee's list, so each pending request is kept.
                                    foreach (JToken attribute in attributesToken.Children().ToArray())
                                    {
                                        AppControlData appControlData = new AppControlData();
                                        // RequestID is read as an integer and stored as text, so a
                                        // non-numeric RequestID throws and the whole call returns
                                        // null.
                                        appControlData.RequestID = Convert.ToString(attribute.Value<int>("RequestID"));
                                        List<ControlData> controlDataList = new List<ControlData>();
                                        // Each RequestData element is expected to carry FieldName,
                                        // FieldType and FieldValue, with keys in this exact
                                        // capitalization.
                                        JToken[] requestDataToken = attribute.Value<JToken>("RequestData").Children().ToArray();
                                        for (int i = 0; i < requestDataToken.Length; i++)
                                        {
                                            JToken jTkn = requestDataToken[i];
                                            string mappedFieldName = string.Empty;
                                            try
                                            {
                                                // Direction 2 rows map an external field name
                                                // (AppObjName) to the display name (ObjName).
                                                // Indexing [0] throws when no row matches, and the
                                                // catch then keeps the external name. For example,
                                                // FieldName "EMP_NO" with a matching row whose
                                                // ObjName is "Employee No" becomes "Employee No".
                                                mappedFieldName = ((from DataRow entry in results.Tables[1].Rows.Cast<DataRow>().ToList().Where(x => Convert.ToInt32(x["Direction"]) == 2).Where(y => Convert.ToString(y["AppObjName"]) == jTkn.Value<string>("FieldName")) select Convert.ToString(entry["ObjName"])).ToList())[0];
                                                if (string.IsNullOrEmpty(mappedFieldName))
                                                {
                                                    mappedFieldName = jTkn.Value<string>("FieldName");
                                                }
                                            }
                                            catch
                                            {
                                                // The fallback covers both an unmatched field and a
                                                // matched row with an empty ObjName, which the check
                                                // just above handles.
                                                mappedFieldName = jTkn.Value<string>("FieldName");
                                            }

                                            // FieldType is looked up under "OutPut" plus the
                                            // incoming type, for example "OutPutTimestamp", and a
                                            // missing key throws and fails the whole call.
                                            // Timestamp values are parsed and reformatted to
                                            // year-month-day with no time part.
                                            controlDataList.Add(new ControlData
                                            {
                                                FieldName = mappedFieldName,
                                                FieldType = appControls["OutPut" + jTkn.Value<string>("FieldType")],
                                                FieldValue = jTkn.Value<string>("FieldType").Equals("Timestamp") ? DateTime.Parse(jTkn.Value<string>("FieldValue")).ToString("yyyy-MM-dd") : jTkn.Value<string>("FieldValue")
                                            });
                                        }

                                        appControlData.RequestData = controlDataList;
                                        lstControlData.Add(appControlData);
                                    }

                                    empRequestData.Attributes = lstControlData;
                                    empRequestDataList.Add(empRequestData);
                                }

                                result = empRequestDataList;

                                break;
                            // Code 2 and all other codes give null, the same result as a failure,
                            // so callers cannot tell "nothing returned" apart from an error.
                            case 2:
                                result = null;
                                break;
                            default:
                                result = null;
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception anywhere in the parsing drops all entries gathered so far.
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Fetch Approval Request Details for a specific Request ID.
        /// </summary>
        /// <param name="requestID">Request ID, for which the details has to be fetched</param>
        /// <param name="appID">Application ID</param>
        /// <param name="GGID">Requestor GGID</param>
        /// <returns>Approval Request Details</returns>
        public object GetApprovalRequestDetails(string requestID, string appID, string GGID)
        {
            // Returns one EmpRequestData for a Code 1 reply and null otherwise.
            object result = null;

            try
            {
                // Getting the decryption passcode from config file.
                string passCode = Cryptography.Instance.DecodeFromUTF32(ConfigManager.Instance.AppConfig["PassCode"]);
                appID = Cryptography.Instance.OpenSSLDecrypt(appID, passCode);

                DbCommand command = this.DefaultDB.GetStoredProcCommand("spAC_GetMethodDetails");
                this.DefaultDB.AddInParameter(command, "@AppID", DbType.Int32, appID);
                this.DefaultDB.AddInParameter(command, "@MethodName", DbType.String, "GetApprovalRequestDetails");
                using (DataSet results = this.DefaultDB.ExecuteDataSet(command))
                {
                    // Built the same way as in GetApprovalRequests: Direction 3 rows ordered by
                    // Level, and the method fails with null if there are none.
                    DataTable getApprovalRequestDetails = (from DataRow x in results.Tables[1].Rows.Cast<DataRow>().ToList().Where(x => Convert.ToInt32(x["Direction"]) == 3) select x).OrderBy(x => x["Level"]).CopyToDataTable();
                    Dictionary<string, object> inPutData = new Dictionary<string, object>();
                    inPutData.Add("GGID", GGID);
                    // The raw requestID goes into the body as sent; unlike appID it is not
                    // decrypted here.
                    inPutData.Add("RequestID", requestID);

                    JObject response = JObject.Parse(Convert.ToString(this.GetPOSTResponse(Convert.ToInt32(appID), Convert.ToString(results.Tables[0].Rows[0]["MethodURL"]), getApprovalRequestDetails, inPutData)));
                    if (response != null)
                    {
                        int Code = (from JProperty x in response.Properties() where x.Name == "Code" select x).First().Value.Value<int>();
                        switch (Code)
                        {
                            case 1:
                                EmpRequestData empRequestData = new EmpRequestData();
                                // Same two-step descent into "result" as in GetApprovalRequests,
                                // but all entries fill a single object.
                                JToken[] respData = (from JProperty x in response.Properties() where x.Name == "result" select x).First().Children().Children().ToArray();
                                Dictionary<string, string> appControls = this.GetAppControls(appID);
                                foreach (JToken respDetail in respData)
                                {
                                    List<AppControlData> lstControlData = new List<AppControlData>();
                                    // This reply uses different key names from the list call:
                                    // EMAIL_ID, Request_ID, fieldName, datatype and fieldValue.
                                    // Because one EmpRequestData is reused, each entry overwrites
                                    // EmpEmailID and Attributes, so the values from the last entry
                                    // are what is returned.
                                    empRequestData.EmpEmailID = respDetail.Value<string>("EMAIL_ID");

                                    JToken attributesToken = respDetail.Value<JToken>("Attributes");

                                    foreach (JToken attribute in attributesToken.Children().ToArray())
                                    {
                                        AppControlData appControlData = new AppControlData();
                                        // Request_ID is read as an integer, so a non-numeric value
                                        // throws and the method returns null.
                                        appControlData.RequestID = Convert.ToString(attribute.Value<int>("Request_ID"));
                                        List<ControlData> controlDataList = new List<ControlData>();
                                        JToken[] requestDataToken = attribute.Value<JToken>("RequestData").Children().ToArray();
                                        for (int i = 0; i < requestDataToken.Length; i++)
                                        {
                                            JToken jTkn = requestDataToken[i];
                                            string mappedFieldName = string.Empty;
                                            try
                                            {
                                                // Lower-case "fieldName" is matched against
                                                // Direction 2 AppObjName values, with the same
                                                // fallback to the external name when no mapping
                                                // exists or the mapping is empty.
                                                mappedFieldName = ((from DataRow entry in results.Tables[1].Rows.Cast<DataRow>().ToList().Where(x => Convert.ToInt32(x["Direction"]) == 2).Where(y => Convert.ToString(y["AppObjName"]) == jTkn.Value<string>("fieldName")) select Convert.ToString(entry["ObjName"])).ToList())[0];
                                                if (string.IsNullOrEmpty(mappedFieldName))
                                                {
                                                    mappedFieldName = jTkn.Value<string>("fieldName");
                                                }
                                            }
                                            catch
                                            {
                                                mappedFieldName = jTkn.Value<string>("fieldName");
                                            }

                                            // The control type key is "OutPut" plus the "datatype"
                                            // value, and Timestamp values are again shortened to
                                            // year-month-day.
                                            controlDataList.Add(new ControlData
                                            {
                                                FieldName = mappedFieldName,
                                                FieldType = appControls["OutPut" + jTkn.Value<string>("datatype")],
                                                FieldValue = jTkn.Value<string>("datatype").Equals("Timestamp") ? DateTime.Parse(jTkn.Value<string>("fieldValue")).ToString("yyyy-MM-dd") : jTkn.Value<string>("fieldValue")
                                            });
                                        }

                                        appControlData.RequestData = controlDataList;
                                        lstControlData.Add(appControlData);
                                    }

                                    empRequestData.Attributes = lstControlData;
                                }

                                // If "result" has no entries, this is still a non-null
                                // EmpRequestData with no email and no attributes.
                                result = empRequestData;
                                break;
                            case 2:
                                result = null;
                                break;
                            default:
                                result = null;
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Use this function to submit approval request status.
        /// </summary>
        /// <param name="requestIDs">Request IDs for which the status has to be submitted.</param>
        /// <param name="appID">Application ID</param>
        /// <param name="GGID">Requestor GGID</param>
        /// <param name="decision">Decision (1 / 2)</param>
        /// <returns>Submit Approval Request status</returns>
        public object SubmitApprovalRequests(List<string> requestIDs, string appID, string GGID, int decision)
        {
            // Ends as an ApprovalResultData for a Code 1 reply and null for every other outcome.
            object result = null;

            try
            {
                // Getting the decryption passcode from config file.
                string passCode = Cryptography.Instance.DecodeFromUTF32(ConfigManager.Instance.AppConfig["PassCode"]);
                appID = Cryptography.Instance.OpenSSLDecrypt(appID, passCode);

                DbCommand command = this.DefaultDB.GetStoredProcCommand("spAC_GetMethodDetails");
                this.DefaultDB.AddInParameter(command, "@AppID", DbType.Int32, appID);
                this.DefaultDB.AddInParameter(command, "@MethodName", DbType.String, "SubmitApprovalRequests");
                using (DataSet results = this.DefaultDB.ExecuteDataSet(command))
                {
                    // Same Direction 3 request-layout query as the other methods, here for
                    // SubmitApprovalRequests.
                    DataTable submitApprovalRequest = (from DataRow x in results.Tables[1].Rows.Cast<DataRow>().ToList().Where(x => Convert.ToInt32(x["Direction"]) == 3) select x).OrderBy(x => x["Level"]).CopyToDataTable();
                    Dictionary<string, object> inPutData = new Dictionary<string, object>();
                    inPutData.Add("GGID", GGID);
                    // The list is stored as List<string> because ConvertToJObject casts to exactly
                    // that type for an "Array" DataType; another list type would throw there and
                    // make the body null.
                    inPutData.Add("RequestIDs", requestIDs);
                    // decision is stored as an int, which the "integer" DataType branch of
                    // ConvertToJObject converts back with Convert.ToInt32.
                    inPutData.Add("Decision", decision);

                    JObject response = JObject.Parse(Convert.ToString(this.GetPOSTResponse(Convert.ToInt32(appID), Convert.ToString(results.Tables[0].Rows[0]["MethodURL"]), submitApprovalRequest, inPutData)));
                    if (response != null)
                    {
                        // As in the other calls, a missing "Code" property throws and gives null,
                        // and only Code 1 is parsed.
                        int Code = (from JProperty x in response.Properties() where x.Name == "Code" select x).First().Value.Value<int>();
                        switch (Code)
                        {
                            case 1:
                                ApprovalResultData approvalStatusData = new ApprovalResultData();
                                Dictionary<string, string> appControls = this.GetAppControls(appID);
                                // Collects every top-level property named "userdata"; a reply
                                // without one gives an empty ApprovalResultData with default
                                // values.
                                JProperty[] respData = (from JProperty x in response.Properties() where x.Name == "userdata" select x).ToArray();
                                foreach (JProperty resData in respData)
                                {
                                    // Index [0] of a property's children is its value; that
                                    // value's children are its inner properties, such as "GGID"
                                    // and the decision groups.
                                    JToken[] userDataProperties = resData.Children().ToArray()[0].Children().ToArray();
                                    List<DecisionData> decisionDataList = new List<DecisionData>();
                                    // The loop variable is typed as JProperty, so userdata must be
                                    // a JSON object; any other child token throws
                                    // InvalidCastException and the method returns null.
                                    foreach (JProperty resDetail in userDataProperties)
                                    {
                                        // GGID is the only name handled specially; every other
                                        // property is treated as a group of decision entries.
                                        if (resDetail.Name == "GGID")
                                        {
                                            approvalStatusData.GGID = resDetail.Children().ToArray()[0].Value<string>();
                                        }
                                        else
                                        {
                                            // Result starts at 1 and drops to 0 at any DECISION
                                            // of 0. Every request gets an entry with its own
                                            // result. For example, decisions 1, 1, 0, 1 give four
                                            // entries and an overall Result of 0.
                                            int decisionResult = 1;
                                            // Each decision entry needs RequestID and DECISION;
                                            // DECISION is read as an integer, so a non-numeric
                                            // value throws and fails the call.
                                            JToken[] requestDecisions = resDetail.Children().ToArray()[0].Children().ToArray();
                                            foreach (JToken resReqDecData in requestDecisions)
                                            {
                                                if (resReqDecData.Value<int>("DECISION").Equals(0))
                                                {
                                                    decisionResult = 0;
                                                }

                                                decisionDataList.Add(
                                                    new DecisionData
                                                    {
                                                        RequestID = resReqDecData.Value<string>("RequestID"),
                                                        Result = resReqDecData.Value<int>("DECISION").Equals(0) ? 0 : 1
                                                    });
                                            }

                                            // Result and ResultData are set for each non-GGID
                                            // property. ResultData keeps growing across properties
                                            // within one userdata, but Result reflects only the
                                            // last group processed, since decisionResult restarts
                                            // at 1 for each group.
                                            approvalStatusData.Result = decisionResult;
                                            approvalStatusData.ResultData = decisionDataList;
                                        }
                                    }
                                }

                                // Returned even if no decision groups were found, in which case
                                // Result stays at its default.
                                result = approvalStatusData;
                                break;
                            case 2:
                                result = null;
                                break;
                            default:
                                result = null;
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// This function will fetch all the application controls for a particular application.
        /// </summary>
        /// <param name="appID">Application ID</param>
        /// <returns>Controls list.</returns>
        private Dictionary<string, string> GetAppControls(string appID)
        {
            // Maps each DataType to its Control. It is read with keys such as "OutPutTimestamp",
            // so the table is expected to store DataType values with that prefix.
            Dictionary<string, string> controls = new Dictionary<string, string>();
            try
            {
                DbCommand command = this.DefaultDB.GetStoredProcCommand("spAC_GetActiveControls");
                // appID arrives as the decrypted numeric text and is bound as Int32, so a
                // non-numeric value fails and the method returns null.
                this.DefaultDB.AddInParameter(command, "@AppID", DbType.Int32, appID);
                using (DataSet results = this.DefaultDB.ExecuteDataSet(command))
                {
                    foreach (DataRow appControl in results.Tables[0].Rows)
                    {
                        // Dictionary.Add throws on a duplicate DataType, so two active rows with
                        // the same type make the whole map null.
                        controls.Add(Convert.ToString(appControl["DataType"]), Convert.ToString(appControl["Control"]));
                    }
                }
            }
            catch (Exception)
            {
                // A null map makes every caller's lookup throw, which the caller's own catch turns
                // into a null result.
                controls = null;
            }

            return controls;
        }

        /// <summary>
        /// Gets the WebAPI to get the count for each application.
        /// </summary>
        /// <param name="appID"></param>
        /// <param name="methodName"></param>
        /// <param name="GGID"></param>
        /// <returns>Count of records for a specific application from middleware and the individual APIs</returns>
        private object GetRequestCount(int appID, string methodName, string GGID)
        {
            // Ends as the "count" text for a Code 1 reply, and null when the call fails or returns
            // any other Code.
            object result = null;
            try
            {
                DbCommand command = this.DefaultDB.GetStoredProcCommand("spAC_GetMethodDetails");
                this.DefaultDB.AddInParameter(command, "@AppID", DbType.Int32, appID);
                this.DefaultDB.AddInParameter(command, "@MethodName", DbType.String, methodName);
                using (DataSet results = this.DefaultDB.ExecuteDataSet(command))
                {
                    // Uses the same request-layout query as the public request methods; here
                    // methodName is passed in, and GetApplicationDetails passes
                    // "GetApprovalRequestCount".
                    DataTable getCount = (from DataRow x in results.Tables[1].Rows.Cast<DataRow>().ToList().Where(x => Convert.ToInt32(x["Direction"]) == 3) select x).OrderBy(x => x["Level"]).CopyToDataTable();

                    Dictionary<string, object> inPutData = new Dictionary<string, object>();
                    inPutData.Add("GGID", GGID);

                    // The integer appID is used directly, because GetApplicationDetails passes the
                    // plain database ID rather than an encrypted one.
                    JObject response = JObject.Parse(Convert.ToString(this.GetPOSTResponse(appID, Convert.ToString(results.Tables[0].Rows[0]["MethodURL"]), getCount, inPutData)));
                    if (response != null)
                    {
                        int Code = (from JProperty x in response.Properties() where x.Name == "Code" select x).First().Value.Value<int>();
                        string Message = (from JProperty x in response.Properties() where x.Name == "Message" select x).First().Value.Value<string>();
                        switch (Code)
                        {
                            case 1:
                                // Reads "count" from inside the "result" object as a string; a
                                // missing "count" gives null, and GetApplicationDetails then
                                // leaves the application out.
                                result = ((from JProperty x in response.Properties() where x.Name == "result" select x).First()).Value.Value<string>("count");
                                break;
                            case 2:
                                result = null;
                                break;
                            default:
                                result = null;
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a reply without "Code" or "Message", turns into null.
                result = null;
            }

            return result;
        }

        /// <summary>
        /// This is used to convert input structure to JObject and invoke the POST method.
        /// </summary>
        /// <param name="appID">Application ID</param>
        /// <param name="uri">Web API URI</param>
        /// <param name="inPutStructure">InputStructure Output of Stored Procedure</param>
        /// <param name="inPutData">Input Data</param>
        /// <returns>Response of the WebAPI Request</returns>
        private object GetPOSTResponse(int appID, string uri, DataTable inPutStructure, Dictionary<string, object> inPutData)
        {
            // Holds the response body as a string on success, or the caught Exception object on
            // failure.
            object response = null;

            try
            {
                // Calls the application WEB API with the configured basic authentication.
                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers["Content-type"] = "application/json; charset=utf-8";
                    // The Authorization value is read from a per-application config key;
                    // application 7, for example, uses "7WebAPIAuth". The value is added after
                    // "Basic " without further encoding.
                    string credentialsKey = Convert.ToString(appID) + "WebAPIAuth";
                    webClient.Headers.Add("Authorization", "Basic " + ConfigManager.Instance.AppConfig[credentialsKey]);
                    // If ConvertToJObject fails it returns null, and JsonConvert then serializes
                    // it as the JSON text null, so the request is still sent.
                    string serializedData = JsonConvert.SerializeObject(this.ConvertToJObject(inPutStructure, inPutData));
                    // UploadString sends the body synchronously and returns the whole response
                    // body; non-success HTTP statuses throw WebException.
                    response = webClient.UploadString(uri, "POST", serializedData);
                }
            }
            catch (Exception e)
            {
                // The exception itself is returned instead of being rethrown; callers pass it to
                // Convert.ToString and JObject.Parse, which throws on the exception text and sends
                // them to their own null path.
                response = e;
            }

            return response;
        }

        /// <summary>
        /// To convert any DataTable to Dictionary to JObject for WebAPI
        /// </summary>
        /// <param name="dataTable">InputStructure fetch from the stored proc</param>
        /// <param name="data">Input Data</param>
        /// <returns>JObject to call the WebAPI</returns>
        private JObject ConvertToJObject(DataTable dataTable, Dictionary<string, object> data)
        {
            // Stays null until a Level 0 row is seen; a table without one makes the first Level 1
            // Add throw, and null is returned.
            JObject jObject = null;
            try
            {
                // Rows are expected in Level order, which the callers ensure with OrderBy, so the
                // root object exists before any Level 1 row adds to it.
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    int level = Convert.ToInt32(dataRow["Level"]);
                    switch (level)
                    {
                        // A Level 0 row only starts a new root object. Another Level 0 row would
                        // replace the root, so properties added before it would be lost.
                        case 0:
                            jObject = new JObject();
                            break;
                        case 1:
                            // Child rows are found in the whole table by matching ParentName to
                            // this row's AppObjName. Rows of any other level are used only as
                            // children and are skipped by the outer switch.
                            List<DataRow> childRows = dataTable.Rows.Cast<DataRow>().ToList().Where(x => Convert.ToString(x["ParentName"]) == Convert.ToString(dataRow["AppObjName"])).ToList();
                            if (childRows.Count > 0)
                            {
                                JObject childJobject = new JObject();
                                foreach (DataRow childRow in childRows)
                                {
                                    string appObjName = Convert.ToString(childRow["AppObjName"]);
                                    string objName = Convert.ToString(childRow["ObjName"]);
                                    string dataType = Convert.ToString(childRow["DataType"]);
                                    // DataType picks the JSON form of the value, and the lookup in
                                    // data uses ObjName while the output name uses AppObjName.
                                    // Types other than "string", "Array" and "integer" are
                                    // skipped, and an ObjName missing from data throws and the
                                    // method returns null.
                                    switch (dataType)
                                    {
                                        case "string":
                                            childJobject.Add(appObjName, Convert.ToString(data[objName]));
                                            break;
                                        case "Array":
                                            JArray newArr = new JArray();
                                            // The value must be a List<string>; for example,
                                            // RequestIDs "11" and "12" become the JSON array
                                            // ["11","12"].
                                            foreach (string item in (List<string>)data[objName])
                                            {
                                                newArr.Add(item);
                                            }

                                            childJobject.Add(appObjName, newArr);
                                            break;
                                        case "integer":
                                            childJobject.Add(appObjName, Convert.ToInt32(data[objName]));
                                            break;
                                    }
                                }

                                // For example, a Level 1 row "Input" with children "EmpGGID"
                                // (ObjName GGID, string) and "Action" (ObjName Decision, integer)
                                // becomes {"Input":{"EmpGGID":"…","Action":1}}.
                                jObject.Add(Convert.ToString(dataRow["AppObjName"]), childJobject);
                            }
                            else
                            {
                                // A Level 1 row with no children becomes a top-level string
                                // property filled from data under its ObjName.
                                jObject.Add(Convert.ToString(dataRow["AppObjName"]), Convert.ToString(data[Convert.ToString(dataRow["ObjName"])]));
                            }

                            break;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure discards the partly built object and returns null, which
                // GetPOSTResponse then sends as the JSON text null.
                jObject = null;
            }

            return jObject;
        }

        #endregion Private DAL Methods
    }
}
