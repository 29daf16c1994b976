/*
 * A response envelope: an error number, a message and a token, plus a payload of any type in
 * Tuple.
 */
using System;

namespace SYSALIN.ApprovalCenterMiddleWare.Common.Entities
{
    public class ResponseData
    {
        public int ErrorID { get; set; }
        public string Message { get; set; }
        public String Token { get; set; }
        public Object Tuple { get; set; }

    }
}
