-- Approval Center middleware: tables and stored procedures read by ConfigManager and ACMiddlewareDAL.
-- MariaDB syntax as accepted with sql_mode MSSQL (strings in single quotes).

CREATE TABLE tblAC_AppConfig (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    [Key] VARCHAR(100) NOT NULL,
    [Type] VARCHAR(50) NULL,
    [Value] VARCHAR(1000) NULL,
    IsActive BIT NOT NULL DEFAULT 1
);

CREATE TABLE tblAC_Session (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    LoginID VARCHAR(100) NOT NULL,
    Token VARCHAR(1000) NOT NULL,
    LoginTime DATETIME NOT NULL,
    LastActivity DATETIME NOT NULL,
    SignedOut BIT NOT NULL DEFAULT 0
);

CREATE TABLE tblAC_Application (
    AppID INT PRIMARY KEY,
    AppName VARCHAR(100) NOT NULL,
    AppIcon VARCHAR(200) NULL,
    IsActive BIT NOT NULL DEFAULT 1
);

CREATE TABLE tblAC_AppMethod (
    MethodID INT AUTO_INCREMENT PRIMARY KEY,
    AppID INT NOT NULL,
    MethodName VARCHAR(100) NOT NULL,
    MethodURL VARCHAR(500) NOT NULL
);

-- Direction 3: request body (Level 0 root, Level 1 fields or parents, Level 2 children by ParentName);
-- Direction 2: response field name mapping AppObjName -> ObjName.
CREATE TABLE tblAC_MethodStructure (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    MethodID INT NOT NULL,
    Direction INT NOT NULL,
    Level INT NOT NULL,
    AppObjName VARCHAR(100) NOT NULL,
    ObjName VARCHAR(100) NULL,
    DataType VARCHAR(50) NULL,
    ParentName VARCHAR(100) NULL
);

CREATE TABLE tblAC_AppControl (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    AppID INT NOT NULL,
    DataType VARCHAR(100) NOT NULL,
    Control VARCHAR(100) NOT NULL,
    IsActive BIT NOT NULL DEFAULT 1
);

DELIMITER //

CREATE PROCEDURE spAC_GenerateSession(IN NTLoginID VARCHAR(100), IN TokenID VARCHAR(1000), IN LogInDateTime DATETIME)
BEGIN
    INSERT INTO tblAC_Session (LoginID, Token, LoginTime, LastActivity) VALUES (NTLoginID, TokenID, LogInDateTime, LogInDateTime);
    SELECT LAST_INSERT_ID();
END //

-- Renews a session of that login that is not signed out and was active within TimeOutInterval minutes.
CREATE PROCEDURE spAC_SessionManagement(IN SessionID BIGINT, IN NTLoginID VARCHAR(100), IN TokenID VARCHAR(1000), IN TimeOutInterval SMALLINT, IN LogInDateTime DATETIME, IN IsSignOut VARCHAR(10))
BEGIN
    DECLARE lastSeen DATETIME DEFAULT NULL;
    DECLARE isSignedOut BIT DEFAULT 0;
    SELECT s.LastActivity, s.SignedOut INTO lastSeen, isSignedOut FROM tblAC_Session s WHERE s.ID = SessionID AND s.LoginID = NTLoginID;
    IF lastSeen IS NULL THEN
        SELECT 'Invalid Session';
    ELSEIF isSignedOut = 1 THEN
        SELECT 'Session Signed Out';
    ELSEIF IsSignOut IN ('1', 'true') THEN
        UPDATE tblAC_Session SET SignedOut = 1, LastActivity = LogInDateTime WHERE ID = SessionID;
        SELECT 'Signed Out';
    ELSEIF lastSeen < LogInDateTime - INTERVAL TimeOutInterval MINUTE THEN
        SELECT 'Session Expired';
    ELSE
        UPDATE tblAC_Session SET LastActivity = LogInDateTime WHERE ID = SessionID;
        SELECT 'Session Renewed';
    END IF;
END //

CREATE PROCEDURE spAC_GetActiveApplication()
BEGIN
    SELECT a.AppID, a.AppName, a.AppIcon FROM tblAC_Application a WHERE a.IsActive = 1 ORDER BY a.AppID;
END //

CREATE PROCEDURE spAC_GetMethodDetails(IN AppID INT, IN MethodName VARCHAR(100))
BEGIN
    SELECT m.MethodURL FROM tblAC_AppMethod m WHERE m.AppID = AppID AND m.MethodName = MethodName;
    SELECT s.Direction, s.Level, s.AppObjName, s.ObjName, s.DataType, s.ParentName
    FROM tblAC_MethodStructure s JOIN tblAC_AppMethod m ON m.MethodID = s.MethodID
    WHERE m.AppID = AppID AND m.MethodName = MethodName
    ORDER BY s.Direction, s.Level, s.ID;
END //

CREATE PROCEDURE spAC_GetActiveControls(IN AppID INT)
BEGIN
    SELECT c.DataType, c.Control FROM tblAC_AppControl c WHERE c.AppID = AppID AND c.IsActive = 1;
END //

DELIMITER ;
