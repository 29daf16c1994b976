// Stand-in for the outside servers that the data layer calls: the SSO token-validation service
// (POST /token/IsValidToken) and the approval applications' Web APIs (POST /<app>/<method>).
// An HttpListener on 127.0.0.1 that works on its own JSON data file; the decisions it records are
// kept in memory until it stops.
// Usage: Services.exe [port] [data file]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SYSALIN.ApprovalCenterMiddleWare.Stubs
{
    public static class Program
    {
        private static JObject data;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? Convert.ToInt32(args[0]) : 18080;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            data = JObject.Parse(File.ReadAllText(dataFile));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("services: 127.0.0.1:" + port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                int status = 200;
                JObject answer;
                try
                {
                    string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                    JToken service = path[0] == "token" ? data["TokenService"] : data["Applications"][path[0]];
                    if (service == null || path.Length != 2)
                    {
                        status = 404;
                        answer = new JObject { { "Message", "Not found" } };
                    }
                    else if (context.Request.Headers["Authorization"] != "Basic " + (string)service["Authorization"])
                    {
                        status = 401;
                        answer = new JObject { { "Message", "Unauthorized" } };
                    }
                    else if (path[0] == "token")
                    {
                        answer = ValidateToken(JsonConvert.DeserializeObject<string>(body));
                    }
                    else
                    {
                        answer = Approvals(service, path[1], JObject.Parse(body));
                    }
                }
                catch (Exception ex)
                {
                    status = 400;
                    answer = new JObject { { "Message", ex.Message } };
                }

                byte[] output = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(output, 0, output.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// A token that the data file maps to a directory login is valid.
        /// </summary>
        private static JObject ValidateToken(string token)
        {
            JToken login = token == null ? null : data["TokenService"]["Tokens"][token];
            if (login == null)
            {
                return new JObject { { "IsValidToken", false } };
            }
            return new JObject { { "IsValidToken", true }, { "NTLoginID", login }, { "Token", token } };
        }

        /// <summary>
        /// One application's Web API: count, list, details and decisions of the requests pending with
        /// the approver named in the request body.
        /// </summary>
        private static JObject Approvals(JToken application, string method, JObject request)
        {
            JToken approval = request["Approval"];
            string approver = (string)(approval ?? request)["ApproverGGID"];
            if (!application["Approvers"].Values<string>().Contains(approver))
            {
                return new JObject { { "Code", 0 }, { "Message", "Approver not known to this application" } };
            }

            var pending = application["Requests"].Where(r => (string)r["ApproverGGID"] == approver && r["Decision"] == null).ToList();
            JObject answer = new JObject { { "Code", 1 }, { "Message", "Success" } };
            switch (method)
            {
                case "GetApprovalRequestCount":
                    answer.Add("result", new JObject { { "count", pending.Count } });
                    break;
                case "GetApprovalRequests":
                    answer.Add("result", new JArray(pending.GroupBy(r => (string)r["EmpEmailID"]).Select(g => new JObject
                    {
                        { "EmpEmailID", g.Key },
                        { "Attributes", new JArray(g.Select(r => new JObject { { "RequestID", r["RequestID"] }, { "RequestData", r["RequestData"] } })) }
                    })));
                    break;
                case "GetApprovalRequestDetails":
                    JToken found = pending.FirstOrDefault(r => (string)r["RequestID"] == (string)request["RequestID"]);
                    if (found == null)
                    {
                        return new JObject { { "Code", 0 }, { "Message", "Request not pending with this approver" } };
                    }
                    JArray details = new JArray(found["RequestData"].Select(f => new JObject { { "fieldName", f["FieldName"] }, { "datatype", f["FieldType"] }, { "fieldValue", f["FieldValue"] } }));
                    answer.Add("result", new JArray(new JObject
                    {
                        { "EMAIL_ID", found["EmpEmailID"] },
                        { "Attributes", new JArray(new JObject { { "Request_ID", found["RequestID"] }, { "RequestData", details } }) }
                    }));
                    break;
                case "SubmitApprovalRequests":
                    JArray decisions = new JArray();
                    foreach (string requestID in approval["RequestIDs"].Values<string>())
                    {
                        JToken decided = pending.FirstOrDefault(r => (string)r["RequestID"] == requestID);
                        if (decided != null)
                        {
                            decided["Decision"] = approval["DECISION"];
                            pending.Remove(decided);
                        }
                        decisions.Add(new JObject { { "RequestID", requestID }, { "DECISION", decided != null ? 1 : 0 } });
                    }
                    answer.Add("userdata", new JObject { { "GGID", approver }, { "Requests", decisions } });
                    break;
                default:
                    return new JObject { { "Code", 0 }, { "Message", "Unknown method " + method } };
            }
            return answer;
        }
    }
}
