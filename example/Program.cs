// Example: runs the approval flow through ACMiddlewareBAL for the SSO token given on the command line
// (login, applications, the first application's settings and pending requests, one request's
// details, approval of that request, applications again) and prints each ResponseData as JSON.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SYSALIN.ApprovalCenterMiddleWare.BAL;
using SYSALIN.ApprovalCenterMiddleWare.Common.Entities;

namespace SYSALIN.ApprovalCenterMiddleWare.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument, the SSO token, is accepted. Any other count prints usage and
            // exits with 2, which keeps it apart from 1, the code for a flow that stopped early.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe <token>");
                return 2;
            }

            // The using block disposes the BAL when the flow ends, and on each early return inside
            // it as well.
            using (ACMiddlewareBAL bal = new ACMiddlewareBAL())
            {
                ResponseData login = Print("GenerateSession", bal.GenerateSession(args[0]));
                // Only ErrorID 1 counts as a successful login. Any other value ends the run with
                // exit code 1, after the failed answer has been printed.
                if (login.ErrorID != 1)
                {
                    return 1;
                }
                // The session ID from the login goes into every later request, together with the
                // same token.
                string sessionID = ((UserDetails)login.Tuple).SessioID;

                BaseInfo baseInfo = new BaseInfo { SessionID = sessionID, Token = args[0] };
                // Print returns the response it was given, so Tuple can be cast inline. A null
                // Tuple casts to null and is caught by the check below.
                List<AppDetail> applications = (List<AppDetail>)Print("GetApplicationDetails", bal.GetApplicationDetails(baseInfo)).Tuple;
                if (applications == null || applications.Count == 0)
                {
                    return 1;
                }

                // Only the first application is used for the remaining steps.
                AppBaseInfo appBaseInfo = new AppBaseInfo { SessionID = sessionID, Token = args[0], AppID = applications[0].AppID };
                Print("GetUIConfiguration", bal.GetUIConfiguration(appBaseInfo));
                List<EmpRequestData> requests = (List<EmpRequestData>)Print("GetApprovalRequests", bal.GetApprovalRequests(appBaseInfo)).Tuple;
                if (requests == null || requests.Count == 0)
                {
                    return 1;
                }

                // The first attribute of the first employee group gives the request that is looked
                // at and then decided. An empty Attributes list would throw here.
                string requestID = requests[0].Attributes[0].RequestID;
                Print("GetApprovalRequestDetails", bal.GetApprovalRequestDetails(new AppDetailBaseInfo { SessionID = sessionID, Token = args[0], AppID = appBaseInfo.AppID, RequestID = requestID }));
                Print("SubmitApprovalRequests", bal.SubmitApprovalRequests(new SubmitAppDetailBaseInfo { SessionID = sessionID, Token = args[0], AppID = appBaseInfo.AppID, RequestIDs = new List<string> { requestID }, Decision = 1 }));
                // Applications are read again after the submit, so their counts can be compared
                // with the first listing.
                Print("GetApplicationDetails", bal.GetApplicationDetails(baseInfo));
            }
            return 0;
        }

        /// <summary>
        /// Writes the step name and the whole response as indented JSON, then hands the response
        /// back unchanged.
        /// </summary>
        private static ResponseData Print(string step, ResponseData response)
        {
            Console.WriteLine(step + ": " + JsonConvert.SerializeObject(response, Formatting.Indented));
            return response;
        }
    }
}
