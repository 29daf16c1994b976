-- Seed for the local stand-in database: settings, applications, their Web API methods, request
-- structures and controls. Ports: services stand-in 18080 (stubs/Services), directory 13389.
-- The directory is read anonymously (empty ServiceUserName and ServicePassword): Mono's directory
-- client fails now and then when it closes a connection that bound with a user name.

INSERT INTO tblAC_AppConfig ([Key], [Type], [Value], IsActive) VALUES
('PassCode', 'Security', 'TAAAAG8AAABjAAAAYQAAAGwAAAAjAAAAUAAAAGEAAABzAAAAcwAAAEMAAABvAAAAZAAAAGUAAAAxAAAA', 1),
('USERNAME', 'TokenService', 'tokenclient', 1),
('PASSWORD', 'TokenService', 'token-secret', 1),
('ISVALIDTOKEN', 'TokenService', 'http://127.0.0.1:18080/token/IsValidToken', 1),
('LDAPServerName', 'Directory', 'LDAP://127.0.0.1:13389/dc=sysalin,dc=example', 1),
('ServiceUserName', 'Directory', '', 1),
('ServicePassword', 'Directory', '', 1),
('SESSIONTIMEOUTINTERVAL', 'Session', '20', 1),
('SYSALIN.Approvals', 'WebAPICredential', 'QQAAAHAAAABwAAAAcgAAAG8AAAB2AAAAYQAAAGwAAABzAAAAIwAAAFcAAABlAAAAYgAAADEAAAA=', 1),
('1IsSelectAllRequired', 'UI', 'true', 1),
('1IsGroupingRequired', 'UI', 'true', 1),
('1IsFloatingButtonRequired', 'UI', 'false', 1),
('1IsMoreDetailsRequired', 'UI', 'true', 1),
('1WebAPIAuth', 'WebAPI', 'bGVhdmVhcGk6bGVhdmUtc2VjcmV0', 1),
('2IsSelectAllRequired', 'UI', 'false', 1),
('2IsGroupingRequired', 'UI', 'false', 1),
('2IsFloatingButtonRequired', 'UI', 'true', 1),
('2IsMoreDetailsRequired', 'UI', 'false', 1),
('2WebAPIAuth', 'WebAPI', 'dHJhdmVsYXBpOnRyYXZlbC1zZWNyZXQ=', 1),
('LEGACYTOKENURL', 'TokenService', 'http://127.0.0.1:18080/legacy/IsValidToken', 0);

INSERT INTO tblAC_Application (AppID, AppName, AppIcon, IsActive) VALUES
(1, 'Leave', 'leave.png', 1),
(2, 'Travel', 'travel.png', 1),
(3, 'Timesheet', 'timesheet.png', 0);

INSERT INTO tblAC_AppMethod (MethodID, AppID, MethodName, MethodURL) VALUES
(11, 1, 'GetApprovalRequestCount', 'http://127.0.0.1:18080/app1/GetApprovalRequestCount'),
(12, 1, 'GetApprovalRequests', 'http://127.0.0.1:18080/app1/GetApprovalRequests'),
(13, 1, 'GetApprovalRequestDetails', 'http://127.0.0.1:18080/app1/GetApprovalRequestDetails'),
(14, 1, 'SubmitApprovalRequests', 'http://127.0.0.1:18080/app1/SubmitApprovalRequests'),
(21, 2, 'GetApprovalRequestCount', 'http://127.0.0.1:18080/app2/GetApprovalRequestCount'),
(22, 2, 'GetApprovalRequests', 'http://127.0.0.1:18080/app2/GetApprovalRequests'),
(23, 2, 'GetApprovalRequestDetails', 'http://127.0.0.1:18080/app2/GetApprovalRequestDetails'),
(24, 2, 'SubmitApprovalRequests', 'http://127.0.0.1:18080/app2/SubmitApprovalRequests'),
(31, 3, 'GetApprovalRequestCount', 'http://127.0.0.1:18080/app3/GetApprovalRequestCount');

-- Request bodies of application 1: a plain level-1 field, or a level-1 parent with children.
INSERT INTO tblAC_MethodStructure (MethodID, Direction, Level, AppObjName, ObjName, DataType, ParentName) VALUES
(11, 3, 0, 'Request', NULL, NULL, NULL),
(11, 3, 1, 'ApproverGGID', 'GGID', 'string', NULL),
(12, 3, 0, 'Request', NULL, NULL, NULL),
(12, 3, 1, 'ApproverGGID', 'GGID', 'string', NULL),
(13, 3, 0, 'Request', NULL, NULL, NULL),
(13, 3, 1, 'ApproverGGID', 'GGID', 'string', NULL),
(13, 3, 1, 'RequestID', 'RequestID', 'string', NULL),
(14, 3, 0, 'Request', NULL, NULL, NULL),
(14, 3, 1, 'Approval', NULL, NULL, NULL),
(14, 3, 2, 'ApproverGGID', 'GGID', 'string', 'Approval'),
(14, 3, 2, 'RequestIDs', 'RequestIDs', 'Array', 'Approval'),
(14, 3, 2, 'DECISION', 'Decision', 'integer', 'Approval');

-- Application 2 takes the same request bodies.
INSERT INTO tblAC_MethodStructure (MethodID, Direction, Level, AppObjName, ObjName, DataType, ParentName)
SELECT s.MethodID + 10, s.Direction, s.Level, s.AppObjName, s.ObjName, s.DataType, s.ParentName
FROM tblAC_MethodStructure s WHERE s.MethodID BETWEEN 11 AND 14;

-- Response field names: the application's name (AppObjName) shown under the middleware's (ObjName).
INSERT INTO tblAC_MethodStructure (MethodID, Direction, Level, AppObjName, ObjName, DataType, ParentName) VALUES
(12, 2, 1, 'LeaveType', 'Leave Type', NULL, NULL),
(12, 2, 1, 'FromDate', 'From', NULL, NULL),
(12, 2, 1, 'Days', '', NULL, NULL),
(13, 2, 1, 'LeaveType', 'Leave Type', NULL, NULL),
(13, 2, 1, 'FromDate', 'From', NULL, NULL),
(22, 2, 1, 'Destination', 'Destination', NULL, NULL),
(22, 2, 1, 'TravelDate', 'Travel Date', NULL, NULL),
(22, 2, 1, 'Cost', 'Estimated Cost', NULL, NULL),
(23, 2, 1, 'TravelDate', 'Travel Date', NULL, NULL),
(23, 2, 1, 'Cost', 'Estimated Cost', NULL, NULL);

INSERT INTO tblAC_AppControl (AppID, DataType, Control, IsActive) VALUES
(1, 'OutPutString', 'Label', 1),
(1, 'OutPutTimestamp', 'DateLabel', 1),
(1, 'OutPutNumber', 'NumberLabel', 1),
(2, 'OutPutString', 'Label', 1),
(2, 'OutPutTimestamp', 'DateLabel', 1),
(2, 'OutPutNumber', 'CurrencyLabel', 1),
(2, 'OutPutNumber', 'NumberLabel', 0);
