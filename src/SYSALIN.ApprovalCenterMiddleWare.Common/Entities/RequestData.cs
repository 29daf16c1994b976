/*
 * Nested request payloads and approval results. Under an employee's email, each request ID holds a
 * list of named, typed field values. Decisions pair an integer result with a request ID and are
 * grouped with an overall result and a GGID.
 */
using System;
using System.Collections.Generic;

namespace SYSALIN.ApprovalCenterMiddleWare.Common.Entities
{
    public class ControlData
    {
        public String FieldName { get; set; }
        public Object FieldValue { get; set; }
        public string FieldType { get; set; }
    }
    public class AppControlData
    {
        public String RequestID { get; set; }
        public List<ControlData> RequestData { get; set; }
    }
    public class EmpRequestData
    {
        public String EmpEmailID { get; set; }
        public List<AppControlData> Attributes { get; set; }
    }
    public class DecisionData
    {
        public Int32 Result { get; set; }
        public String RequestID { get; set; }
    }
    public class ApprovalResultData
    {
        public List<DecisionData> ResultData { get; set; }
        public Int32 Result { get; set; }
        public String GGID { get; set; }
        
    }
}
