-- What HcUtility's SQL and procedures need, in MariaDB's MSSQL-mode dialect (the SQL Server
-- stand-in): getdate(), the bill-number procedure and the after-save and delete procedures.
CREATE OR REPLACE FUNCTION getdate() RETURNS datetime RETURN now();

-- The last number drawn for each bill type.
CREATE TABLE IF NOT EXISTS SysBillNo (
  BillType varchar(20) NOT NULL PRIMARY KEY,
  LastNo int NOT NULL
);

-- One row for each call of sMsSysAfterSave, sMsSysBeforeDelete and sMsSysAfterDelete.
CREATE TABLE IF NOT EXISTS SysProcCall (
  Id int AUTO_INCREMENT PRIMARY KEY,
  ProcName varchar(50) NOT NULL,
  BillNo varchar(20),
  YwType varchar(20),
  UserCode varchar(50),
  CallTime datetime NOT NULL DEFAULT now()
);

DELIMITER //

-- The next number for a bill type: the type followed by its counter, 8 digits.
CREATE OR REPLACE PROCEDURE sSysGetBillNo(IN ps_BillType varchar(20), OUT ps_BillNo varchar(20))
BEGIN
  INSERT INTO SysBillNo (BillType, LastNo) VALUES (ps_BillType, 1)
    ON DUPLICATE KEY UPDATE LastNo = LastNo + 1;
  SELECT concat(ps_BillType, lpad(LastNo, 8, '0')) INTO ps_BillNo FROM SysBillNo WHERE BillType = ps_BillType;
END//

CREATE OR REPLACE PROCEDURE sMsSysRecordCall(IN ps_ProcName varchar(50), IN ps_BillNo varchar(20), IN ps_YwType varchar(20),
  IN ps_UserCode varchar(50), OUT pi_Result int, OUT ps_Message varchar(2000))
BEGIN
  INSERT INTO SysProcCall (ProcName, BillNo, YwType, UserCode) VALUES (ps_ProcName, ps_BillNo, ps_YwType, ps_UserCode);
  SET pi_Result = 1;
  SET ps_Message = '';
END//

CREATE OR REPLACE PROCEDURE sMsSysAfterSave(IN ps_BillNo varchar(20), IN ps_YwType varchar(20), IN ps_UserCode varchar(50),
  IN ps_UserName varchar(50), OUT pi_Result int, OUT ps_Message varchar(2000))
BEGIN
  CALL sMsSysRecordCall('sMsSysAfterSave', ps_BillNo, ps_YwType, ps_UserCode, pi_Result, ps_Message);
END//

CREATE OR REPLACE PROCEDURE sMsSysBeforeDelete(IN ps_BillNo varchar(20), IN ps_YwType varchar(20), IN ps_UserCode varchar(50),
  IN ps_UserName varchar(50), OUT pi_Result int, OUT ps_Message varchar(2000))
BEGIN
  CALL sMsSysRecordCall('sMsSysBeforeDelete', ps_BillNo, ps_YwType, ps_UserCode, pi_Result, ps_Message);
END//

CREATE OR REPLACE PROCEDURE sMsSysAfterDelete(IN ps_BillNo varchar(20), IN ps_YwType varchar(20), IN ps_UserCode varchar(50),
  IN ps_UserName varchar(50), OUT pi_Result int, OUT ps_Message varchar(2000))
BEGIN
  CALL sMsSysRecordCall('sMsSysAfterDelete', ps_BillNo, ps_YwType, ps_UserCode, pi_Result, ps_Message);
END//

DELIMITER ;
