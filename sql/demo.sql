-- Demo tables for the tests and the example only: a bill head and its body rows.
CREATE TABLE IF NOT EXISTS BillHead (
  BillNo varchar(20) NOT NULL PRIMARY KEY,
  YwType varchar(20),
  Remark varchar(100),
  TimeMark bigint NOT NULL DEFAULT 1,
  ISDELETE int NOT NULL DEFAULT 0,
  DELETETIME datetime NULL,
  DELETEUSER varchar(50) NULL
);

CREATE TABLE IF NOT EXISTS BillBody (
  BillNo varchar(20) NOT NULL,
  LineNo int NOT NULL,
  Goods varchar(50),
  PRIMARY KEY (BillNo, LineNo)
);

-- TimeMark rises on every update, as SQL Server's rowversion does.
CREATE OR REPLACE TRIGGER BillHeadTimeMark BEFORE UPDATE ON BillHead
  FOR EACH ROW SET NEW.TimeMark = OLD.TimeMark + 1;
