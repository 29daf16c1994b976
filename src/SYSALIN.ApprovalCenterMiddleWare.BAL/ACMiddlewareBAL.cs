/*
 * Exposes approval-center operations to callers as ResponseData results, with ErrorID 1 for
 * success and 500 for any failure. Each public method opens its own ACMiddlewareDAL in a using
 * block, so the data layer is disposed even when a step throws. The session-based methods share
 * one pipeline: validate the session ID and token through IsValidToken, resolve the user through
 * an LDAP search on the returned NTLoginID, then pass the user's GGID to a DAL query. Exceptions
 * are caught inside every method and turned into a failure value instead of being rethrown.
 */
using SYSALIN.ApprovalCenterMiddleWare.BAL.Base;
using SYSALIN.ApprovalCenterMiddleWare.Common.Entities;
using SYSALIN.ApprovalCenterMiddleWare.DAL;
using System;
using System.Collections.Generic;
using SYSALIN.ApprovalCenterMiddleWare.Common.Core;
using System.Net;

namespace SYSALIN.ApprovalCenterMiddleWare.BAL
{
    /// <summary>
    /// Holds no fields, so each call builds its own DAL and reads configuration through the
    /// ConfigManager and LDAPBL singletons.
    /// </summary>
    public class ACMiddlewareBAL : BaseBAL
    {
        /// <summary>
        /// Validates a bare token, asks the DAL for a session for the token's NTLoginID, and
        /// returns that session value encrypted inside a UserDetails tuple together with the user's
        /// LDAP full name.
        /// </summary>
        public ResponseData GenerateSession(string tokenID)
        {
            ResponseData response = new ResponseData();
            try
            {
                using (ACMiddlewareDAL dal = new ACMiddlewareDAL())
                {
                    // The literal "GenerateSession" is passed where the other methods pass a
                    // session ID. If the dictionary lacks the "IsValidToken" key, the indexer
                    // throws KeyNotFoundException, and the catch block turns that into ErrorID
                    // 500.
                    Dictionary<string, object> tokenResult = dal.IsValidToken("GenerateSession", tokenID);
                    // Convert.ToBoolean returns false for a null value, so a null validity flag
                    // takes the failure branch rather than throwing.
                    if (Convert.ToBoolean(tokenResult["IsValidToken"]) == true)
                    {
                        string nlogin = Convert.ToString(tokenResult["NTLoginID"]);
                        // DateTime.Now is local server time, so the timestamp stored with the
                        // session depends on the host's time zone.
                        var result = dal.GenerateSession(nlogin, tokenID, DateTime.Now);
                        // The DAL signals failure by returning the string "-500". Any other value
                        // is treated as a session identifier.
                        if (!result.Equals("-500"))
                        {
                            // The session value is encrypted with OpenSSLEncrypt. The key is the
                            // "PassCode" configuration entry after it passes through
                            // DecodeFromUTF32.
                            result = result == "-500" ? Convert.ToString(500) : Cryptography.Instance.OpenSSLEncrypt(result, Cryptography.Instance.DecodeFromUTF32(ConfigManager.Instance.AppConfig["PassCode"]));
                            response.ErrorID = 1;
                            response.Token = Convert.ToString(tokenResult["Token"]);
                            // The LDAP search runs with the service account credentials from
                            // configuration. If it returns null, reading FullName on the next line
                            // throws. The catch block then clears the Token and ErrorID already
                            // set above and reports 500.
                            var userDetails = LDAPBL.Instance.GetUserDetailsBySearch(new LDAPData(), ConfigManager.Instance.AppConfig["LDAPServerName"], ConfigManager.Instance.AppConfig["ServiceUserName"], ConfigManager.Instance.AppConfig["ServicePassword"], Convert.ToString(tokenResult["NTLoginID"]));
                            // The encrypted session value goes into the UserDetails property named
                            // SessioID, spelled as it stands.
                            response.Tuple = new UserDetails() { SessioID = result, EmpName = userDetails.FullName };
                            response.Message = "Successful";
                        }
                        else
                        {
                            response.ErrorID = 500;
                            // Unlike the other failure paths, the raw "-500" string from the DAL
                            // is returned in Tuple.
                            response.Tuple = result;
                            response.Message = "Error Recived ";
                        }
                    }
                    else
                    {
                        // An invalid token leaves Token unset, so callers get no token on this
                        // path.
                        response.ErrorID = 500;
                        response.Tuple = null;
                        response.Message = "Error Recived ";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the DAL, encryption, configuration lookup or LDAP ends here.
                // Every response field is overwritten, so nothing set before the failure leaks
                // out. The exception itself is discarded.
                response.ErrorID = 500;
                response.Message = "Error Recived ";
                response.Tuple = null;
                response.Token = null;
            }
            return response;
        }

        /// <summary>
        /// Looks up a NetworkCredential for the given user name through the DAL. Callers get null
        /// both when the DAL returns null and when any exception occurs, so the two cases cannot be
        /// told apart.
        /// </summary>
        public NetworkCredential GetWebAPICredential(string userName)
        {
            NetworkCredential networkCredential = null;
            try
            {
                using (ACMiddlewareDAL dal = new ACMiddlewareDAL())
                {
                    networkCredential = dal.GetWebAPICredential(userName);
                }
            }
            catch (Exception ex)
            {
                // A failed lookup yields null rather than a partial credential.
                networkCredential = null;
            }
            return networkCredential;
        }

        /// <summary>
        /// Returns whatever the DAL produces for the input. The initial string.Empty is always
        /// replaced, either by the DAL result or by null when an exception occurs.
        /// </summary>
        public string GetEncryptedData(string input)
        {
            string encryptedData = string.Empty;
            try
            {
                using (ACMiddlewareDAL dal = new ACMiddlewareDAL())
                {
                    encryptedData = dal.GetEncryptedData(input);
                }
            }
            catch (Exception ex)
            {
                // Null here marks an exception, unlike string.Empty, which the DAL itself could
                // return.
                encryptedData = null;
            }
            return encryptedData;
        }
                       
        /// <summary>
        /// Returns the application list for the user behind a renewed session. The DAL is queried
        /// with the user's LDAP GGID and full name rather than the NTLoginID.
        /// </summary>
        public ResponseData GetApplicationDetails(BaseInfo baseInfo)
        {
            ResponseData response = new ResponseData();
            try
            {
                using (ACMiddlewareDAL dal = new ACMiddlewareDAL())
                {
                    Dictionary<string, object> tokenResult = dal.IsValidToken(baseInfo.SessionID, baseInfo.Token);
                    // Both checks must pass: the token must be valid and the session state must
                    // read exactly "Session Renewed". If either fails, the response carries
                    // ErrorID 500.
                    if (Convert.ToBoolean(tokenResult["IsValidToken"]) == true && "Session Renewed" == Convert.ToString(tokenResult["SessionManagement"]))
                    {
                        // The NTLoginID comes from the token lookup, not from the request, so a
                        // caller cannot ask for another user's data.
                        var userDetails = LDAPBL.Instance.GetUserDetailsBySearch(new LDAPData(), ConfigManager.Instance.AppConfig["LDAPServerName"], ConfigManager.Instance.AppConfig["ServiceUserName"], ConfigManager.Instance.AppConfig["ServicePassword"], Convert.ToString(tokenResult["NTLoginID"]));
                        // The DAL result is stored before the null check. On the else path Tuple
                        // is already null and Token stays unset.
                        response.Tuple = dal.GetApplicationDetails(userDetails.GGID, userDetails.FullName);
                        if (response.Tuple != null)
                        {
                            // The token returned by IsValidToken is echoed back only on success.
                            response.Token = Convert.ToString(tokenResult["Token"]);
                            response.ErrorID = 1;
                            response.Message = "Successful";
                        }
                        else
                        {
                            response.ErrorID = 500;
                            response.Message = "Error Recived";
                        }
                    }
                    else
                    {
                        response.ErrorID = 500;
                        response.Message = "Error Recived ";
                    }
                }
            }
            catch (Exception ex)
            {
                response.ErrorID = 500;
                response.Message = "Error Recived ";
                response.Tuple = null;
                response.Token = null;
            }
            return response;
        }

        /// <summary>
        /// Follows the same validate-then-LDAP pipeline to fetch UI configuration for one AppID and
        /// the user's GGID.
        /// </summary>
        public ResponseData GetUIConfiguration(AppBaseInfo appBaseInfo)
        {
            ResponseData response = new ResponseData();
            try
            {
                using (ACMiddlewareDAL dal = new ACMiddlewareDAL())
                {
                    Dictionary<string, object> tokenResult = dal.IsValidToken(appBaseInfo.SessionID, appBaseInfo.Token);
                    // The validation rule matches GetApplicationDetails. If the check fails, the
                    // response carries ErrorID 500.
                    if (Convert.ToBoolean(tokenResult["IsValidToken"]) == true && "Session Renewed" == Convert.ToString(tokenResult["SessionManagement"]))
                    {
                        var userDetails = LDAPBL.Instance.GetUserDetailsBySearch(new LDAPData(), ConfigManager.Instance.AppConfig["LDAPServerName"], ConfigManager.Instance.AppConfig["ServiceUserName"], ConfigManager.Instance.AppConfig["ServicePassword"], Convert.ToString(tokenResult["NTLoginID"]));
                        // A null result from the DAL is treated as failure. Any non-null object,
                        // including an empty collection, counts as success.
                        object uiConfig= dal.GetUIConfiguration(appBaseInfo.AppID, userDetails.GGID);
                        if (uiConfig != null)
                        {
                            // Token is not set on success here, unlike GetApplicationDetails and
                            // SubmitApprovalRequests, so this response always carries a null or
                            // default Token.
                            response.Tuple = uiConfig;
                            response.ErrorID = 1;
                            response.Message = "Successful";
                        }
                        else
                        {
                            // Tuple and Token are cleared explicitly, although both are still at
                            // their initial values on this path.
                            response.ErrorID = 500;
                            response.Message = "Error Recived ";
                            response.Tuple = null;
                            response.Token = null;
                        }
                    }
                    else
                    {
                        response.ErrorID = 500;
                        response.Message = "Error Recived ";
                    }
                }
            }
            catch (Exception ex)
            {
                response.ErrorID = 500;
                response.Message = "Error Recived ";
                response.Tuple = null;
                response.Token = null;
            }
            return response;
        }

        /// <summary>
        /// Fetches the approval requests for one AppID that belong to the session's user. It
        /// requires a valid token and the "Session Renewed" session state.
        /// </summary>
        public ResponseData GetApprovalRequests(AppBaseInfo appBaseInfo)
        {
            ResponseData response = new ResponseData();
            try
            {
                using (ACMiddlewareDAL dal = new ACMiddlewareDAL())
                {
                    Dictionary<string, object> tokenResult = dal.IsValidToken(appBaseInfo.SessionID, appBaseInfo.Token);
                    if (Convert.ToBoolean(tokenResult["IsValidToken"]) == true && "Session Renewed" == Convert.ToString(tokenResult["SessionManagement"]))
                    {
                        var userDetails = LDAPBL.Instance.GetUserDetailsBySearch(new LDAPData(), ConfigManager.Instance.AppConfig["LDAPServerName"], ConfigManager.Instance.AppConfig["ServiceUserName"], ConfigManager.Instance.AppConfig["ServicePassword"], Convert.ToString(tokenResult["NTLoginID"]));
                        // Only a null result takes the failure branch. An empty result from the
                        // DAL still reports success.
                        object approvalRequests = dal.GetApprovalRequests(appBaseInfo.AppID, userDetails.GGID);
                        if (approvalRequests != null)
                        {
                            response.Tuple = approvalRequests;
                            response.ErrorID = 1;
                            response.Message = "Successful";
                        }
                        else
                        {
                            response.ErrorID = 500;
                            response.Message = "Error Recived ";
                            response.Tuple = null;
                            response.Token = null;
                        }
                    }
                    else
                    {
                        response.ErrorID = 500;
                        response.Message = "Error Recived ";
                    }
                }
            }
            catch (Exception ex)
            {
                response.ErrorID = 500;
                response.Message = "Error Recived ";
                response.Tuple = null;
                response.Token = null;
            }
            return response;
        }

        /// <summary>
        /// Fetches the details of a single request, identified by RequestID and AppID, for the
        /// session's user. Token validation and the LDAP lookup match the other session-based
        /// methods.
        /// </summary>
        public ResponseData GetApprovalRequestDetails(AppDetailBaseInfo appDetailBaseInfo)
        {
            ResponseData response = new ResponseData();
            try
            {
                using (ACMiddlewareDAL dal = new ACMiddlewareDAL())
                {
                    Dictionary<string, object> tokenResult = dal.IsValidToken(appDetailBaseInfo.SessionID, appDetailBaseInfo.Token);
                    if (Convert.ToBoolean(tokenResult["IsValidToken"]) == true && "Session Renewed" == Convert.ToString(tokenResult["SessionManagement"]))
                    {
                        var userDetails = LDAPBL.Instance.GetUserDetailsBySearch(new LDAPData(), ConfigManager.Instance.AppConfig["LDAPServerName"], ConfigManager.Instance.AppConfig["ServiceUserName"], ConfigManager.Instance.AppConfig["ServicePassword"], Convert.ToString(tokenResult["NTLoginID"]));
                        // The GGID from LDAP is passed along with RequestID and AppID, so the DAL
                        // receives the caller's identity together with the request keys.
                        object requestDetails = dal.GetApprovalRequestDetails(appDetailBaseInfo.RequestID, appDetailBaseInfo.AppID, userDetails.GGID);
                        if (requestDetails != null)
                        {
                            response.Tuple = requestDetails;
                            response.ErrorID = 1;
                            response.Message = "Successful";
                        }
                        else
                        {
                            response.ErrorID = 500;
                            response.Message = "Error Recived ";
                            response.Tuple = null;
                            response.Token = null;
                        }
                    }
                    else
                    {
                        response.ErrorID = 500;
                        response.Message = "Error Recived ";
                    }
                }
            }
            catch (Exception ex)
            {
                response.ErrorID = 500;
                response.Message = "Error Recived ";
                response.Tuple = null;
                response.Token = null;
            }
            return response;
        }
        /// <summary>
        /// Submits one Decision for every ID in RequestIDs under one AppID, acting as the session's
        /// user. On success it returns the DAL result and the refreshed token.
        /// </summary>
        public ResponseData SubmitApprovalRequests(SubmitAppDetailBaseInfo submitAppDetailBaseInfo)
        {
            ResponseData response = new ResponseData();
            try
            {
                using (ACMiddlewareDAL dal = new ACMiddlewareDAL())
                {
                    Dictionary<string, object> tokenResult = dal.IsValidToken(submitAppDetailBaseInfo.SessionID, submitAppDetailBaseInfo.Token);
                    if (Convert.ToBoolean(tokenResult["IsValidToken"]) == true && "Session Renewed" == Convert.ToString(tokenResult["SessionManagement"]))
                    {
                        var userDetails = LDAPBL.Instance.GetUserDetailsBySearch(new LDAPData(), ConfigManager.Instance.AppConfig["LDAPServerName"], ConfigManager.Instance.AppConfig["ServiceUserName"], ConfigManager.Instance.AppConfig["ServicePassword"], Convert.ToString(tokenResult["NTLoginID"]));
                        // The whole RequestIDs value goes to the DAL in one call. This method does
                        // not check each ID on its own.
                        object approvalResult = dal.SubmitApprovalRequests(submitAppDetailBaseInfo.RequestIDs, submitAppDetailBaseInfo.AppID, userDetails.GGID, submitAppDetailBaseInfo.Decision);
                        if (approvalResult != null)
                        {
                            // As in GetApplicationDetails, the token from IsValidToken is returned
                            // only when the DAL gives back a non-null result.
                            response.Token = Convert.ToString(tokenResult["Token"]);
                            response.Tuple = approvalResult;
                            response.ErrorID = 1;
                            response.Message = "Successful";
                        }
                        else
                        {
                            response.ErrorID = 500;
                            response.Message = "Error Recived ";
                            response.Tuple = null;
                            response.Token = null;
                        }
                    }
                    else
                    {
                        response.ErrorID = 500;
                        response.Message = "Error Recived ";
                    }
                }
            }
            catch (Exception ex)
            {
                // If the DAL throws partway through a submission, the caller sees only ErrorID
                // 500, with no indication of which requests were processed.
                response.ErrorID = 500;
                response.Message = "Error Recived ";
                response.Tuple = null;
                response.Token = null;
            }
            return response;
        }
    }
}
