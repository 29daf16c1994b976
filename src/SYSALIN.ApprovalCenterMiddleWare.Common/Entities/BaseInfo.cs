/*
 * Request envelopes built by inheritance: each carries a session ID and token, app requests add
 * AppID, and the detail and submit forms add one request ID, or a list plus a decision code.
 */
using System;
using System.Collections.Generic;

namespace SYSALIN.ApprovalCenterMiddleWare.Common.Entities
{
    public class BaseInfo
    {
        public string SessionID { get; set; }
        public string Token { get; set; }
    }

    public class AppBaseInfo : BaseInfo
    {
        public string AppID { get; set; }
    }

    public class AppDetailBaseInfo : AppBaseInfo
    {
        public string RequestID { get; set; }

    }
    public class SubmitAppDetailBaseInfo : AppBaseInfo
    {
        public List<String> RequestIDs { get; set; }

        public Int32 Decision { get; set; }
    }
}
