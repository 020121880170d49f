-- The customer price bill's database: tables, starting data and the procedures named by the window.
DROP DATABASE IF EXISTS zenlerex;
CREATE DATABASE zenlerex CHARACTER SET utf8mb4;
USE zenlerex;

CREATE TABLE Sys_Company(CompanyID VARCHAR(20) PRIMARY KEY, CompanyName VARCHAR(50) NOT NULL);
CREATE TABLE Sys_User(UserCode VARCHAR(20) PRIMARY KEY, UserName VARCHAR(50) NOT NULL);
CREATE TABLE Sys_UserRight(UserCode VARCHAR(20), FuncCode VARCHAR(50), PRIMARY KEY(UserCode, FuncCode));
-- Kind: T text, R read-only text, C company list, G grid column
CREATE TABLE Sys_InputStyle(StylesCode VARCHAR(50), FieldName VARCHAR(50), Caption VARCHAR(50) NOT NULL, Kind CHAR(1) NOT NULL,
	NotNull BOOL NOT NULL, CopyTake BOOL NOT NULL, SortNo INT NOT NULL, PRIMARY KEY(StylesCode, FieldName));
CREATE TABLE Sys_BillNumber(CompanyID VARCHAR(20), BillIdNumberCode VARCHAR(20), YearMonth CHAR(6), LastNumber INT NOT NULL,
	PRIMARY KEY(CompanyID, BillIdNumberCode, YearMonth));
CREATE TABLE Xs_CustomerPriceMain(PriceMainID VARCHAR(50) PRIMARY KEY, PriceCode VARCHAR(30) NOT NULL, CompanyID VARCHAR(20) NOT NULL,
	BillDate DATE NOT NULL, CustomerName VARCHAR(100) NOT NULL, Checker VARCHAR(20), CheckDate VARCHAR(30), Stoper VARCHAR(20));
CREATE TABLE Xs_CustomerPriceGrid(PriceMainID VARCHAR(50), RowNo INT, GoodsName VARCHAR(100), StartAmount DECIMAL(18,2),
	EndAmount DECIMAL(18,2), Price DECIMAL(18,2), PRIMARY KEY(PriceMainID, RowNo));

INSERT INTO Sys_Company VALUES('01', '总公司'), ('02', '分公司');
INSERT INTO Sys_User VALUES('admin', '管理员'), ('clerk', '业务员');
INSERT INTO Sys_UserRight VALUES('admin', 'Xs_CustomerPrice_Edit'), ('admin', 'Xs_CustomerPrice_Check'), ('clerk', 'Xs_CustomerPrice_Edit');
INSERT INTO Sys_InputStyle VALUES
	('Xs_CustomerPriceEdit', 'PriceMainID', '单据ID', 'R', 1, 0, 1),
	('Xs_CustomerPriceEdit', 'PriceCode', '单据编号', 'R', 1, 0, 2),
	('Xs_CustomerPriceEdit', 'CompanyID', '公司', 'C', 1, 0, 3),
	('Xs_CustomerPriceEdit', 'BillDate', '单据日期', 'T', 1, 0, 4),
	('Xs_CustomerPriceEdit', 'CustomerName', '客户', 'T', 1, 1, 5),
	('Xs_CustomerPriceEdit', 'Checker', '审核人', 'R', 0, 0, 6),
	('Xs_CustomerPriceEdit', 'CheckerName', '审核人姓名', 'R', 0, 0, 7),
	('Xs_CustomerPriceEdit', 'CheckDate', '审核日期', 'R', 0, 0, 8),
	('Xs_CustomerPriceEdit', 'Stoper', '关闭人', 'R', 0, 0, 9),
	('Xs_CustomerPriceEdit', 'GoodsName', '商品', 'G', 0, 1, 10),
	('Xs_CustomerPriceEdit', 'StartAmount', '起始数量', 'G', 0, 1, 11),
	('Xs_CustomerPriceEdit', 'EndAmount', '终止数量', 'G', 0, 1, 12),
	('Xs_CustomerPriceEdit', 'Price', '单价', 'G', 0, 1, 13);

DELIMITER //
-- The bill date keyed in as yyyy-MM-dd; any other text is refused.
CREATE FUNCTION Sys_BillDate(BillDate VARCHAR(30)) RETURNS DATE
BEGIN
	DECLARE vDate DATE;
	DECLARE CONTINUE HANDLER FOR 1411, 1292 SET vDate = NULL;
	SET vDate = STR_TO_DATE(BillDate, '%Y-%m-%d');
	IF IFNULL(YEAR(vDate), 0) = 0 THEN
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '单据日期不正确！';
	END IF;
	RETURN vDate;
END//

-- A value of the bill's XML; ExtractValue leaves the XML escapes as they are.
CREATE FUNCTION Sys_XmlValue(BillData LONGTEXT, Path VARCHAR(100)) RETURNS TEXT
	RETURN REPLACE(REPLACE(REPLACE(ExtractValue(BillData, Path), '&lt;', '<'), '&gt;', '>'), '&amp;', '&')//

-- A new bill id and code from the counter of the company, the bill kind and the bill date's month.
CREATE PROCEDURE Sys_GetBillIdCode(CompanyID VARCHAR(20), BillIdNumberCode VARCHAR(20), BillDate VARCHAR(30), CodePrefix VARCHAR(20))
BEGIN
	DECLARE vMonth CHAR(6) DEFAULT DATE_FORMAT(Sys_BillDate(BillDate), '%Y%m');
	INSERT INTO Sys_BillNumber VALUES(CompanyID, BillIdNumberCode, vMonth, LAST_INSERT_ID(1))
		ON DUPLICATE KEY UPDATE LastNumber = LAST_INSERT_ID(LastNumber + 1);
	SELECT CONCAT(CompanyID, BillIdNumberCode, vMonth, LPAD(LAST_INSERT_ID(), 4, '0')) AS BillID,
		CONCAT(CodePrefix, vMonth, LPAD(LAST_INSERT_ID(), 4, '0')) AS BillCode;
END//

-- Refuses an operation (Action) on a missing bill, and on an approved or closed one where
-- NeedChecked or NeedStopped (0 must not be, 1 must be, NULL either) says otherwise.
CREATE PROCEDURE Xs_CustomerPrice_Judge(ID VARCHAR(50), Action VARCHAR(10), NeedChecked INT, NeedStopped INT)
BEGIN
	DECLARE vChecked INT DEFAULT (SELECT IFNULL(m.Checker, '') <> '' FROM Xs_CustomerPriceMain m WHERE m.PriceMainID = ID);
	DECLARE vStopped INT DEFAULT (SELECT IFNULL(m.Stoper, '') <> '' FROM Xs_CustomerPriceMain m WHERE m.PriceMainID = ID);
	DECLARE vMessage VARCHAR(100) DEFAULT CASE
		WHEN vChecked IS NULL THEN '单据不存在'
		WHEN vChecked <> NeedChecked THEN CONCAT('单据', IF(vChecked, '已', '未'), '审核,不能', Action)
		WHEN vStopped <> NeedStopped THEN CONCAT('单据', IF(vStopped, '已', '未'), '关闭,不能', Action) END;
	IF vMessage IS NOT NULL THEN
		SET vMessage = CONCAT(vMessage, '！');
		SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = vMessage;
	END IF;
END//

CREATE PROCEDURE Xs_CustomerPrice_QueryOne(PriceMainID VARCHAR(50))
BEGIN
	CALL Xs_CustomerPrice_Judge(PriceMainID, '查询', NULL, NULL);
	SELECT m.PriceMainID, m.PriceCode, m.CompanyID, DATE_FORMAT(m.BillDate, '%Y-%m-%d') AS BillDate, m.CustomerName,
		m.Checker, u.UserName AS CheckerName, m.CheckDate, m.Stoper
		FROM Xs_CustomerPriceMain m LEFT JOIN Sys_User u ON u.UserCode = m.Checker WHERE m.PriceMainID = PriceMainID;
	SELECT g.GoodsName, g.StartAmount, g.EndAmount, g.Price FROM Xs_CustomerPriceGrid g WHERE g.PriceMainID = PriceMainID ORDER BY g.RowNo;
END//

-- Saves the bill that the window sends as DataSet XML: table Main (one row) and table Grid.
CREATE PROCEDURE Xs_CustomerPrice_Save(BillData LONGTEXT, IsNew INT)
BEGIN
	DECLARE vID VARCHAR(50) DEFAULT Sys_XmlValue(BillData, '/NewDataSet/Main/PriceMainID');
	DECLARE vDate DATE DEFAULT Sys_BillDate(Sys_XmlValue(BillData, '/NewDataSet/Main/BillDate'));
	DECLARE i INT DEFAULT 1;
	IF IsNew THEN
		INSERT INTO Xs_CustomerPriceMain(PriceMainID, PriceCode, CompanyID, BillDate, CustomerName)
			VALUES(vID, Sys_XmlValue(BillData, '/NewDataSet/Main/PriceCode'), Sys_XmlValue(BillData, '/NewDataSet/Main/CompanyID'),
			vDate, Sys_XmlValue(BillData, '/NewDataSet/Main/CustomerName'));
	ELSE
		CALL Xs_CustomerPrice_Judge(vID, '修改', 0, 0);
		UPDATE Xs_CustomerPriceMain m SET m.CompanyID = Sys_XmlValue(BillData, '/NewDataSet/Main/CompanyID'), m.BillDate = vDate,
			m.CustomerName = Sys_XmlValue(BillData, '/NewDataSet/Main/CustomerName') WHERE m.PriceMainID = vID;
		DELETE FROM Xs_CustomerPriceGrid WHERE PriceMainID = vID;
	END IF;
	WHILE i <= ExtractValue(BillData, 'count(/NewDataSet/Grid)') DO
		INSERT INTO Xs_CustomerPriceGrid VALUES(vID, i, Sys_XmlValue(BillData, CONCAT('/NewDataSet/Grid[', i, ']/GoodsName')),
			NULLIF(ExtractValue(BillData, CONCAT('/NewDataSet/Grid[', i, ']/StartAmount')), ''),
			NULLIF(ExtractValue(BillData, CONCAT('/NewDataSet/Grid[', i, ']/EndAmount')), ''),
			NULLIF(ExtractValue(BillData, CONCAT('/NewDataSet/Grid[', i, ']/Price')), ''));
		SET i = i + 1;
	END WHILE;
END//

CREATE PROCEDURE Xs_CustomerPrice_Insert(BillData LONGTEXT)
BEGIN
	CALL Xs_CustomerPrice_Save(BillData, 1);
END//

CREATE PROCEDURE Xs_CustomerPrice_Update(BillData LONGTEXT)
BEGIN
	CALL Xs_CustomerPrice_Save(BillData, 0);
END//

CREATE PROCEDURE Xs_CustomerPrice_Delete(PriceMainID VARCHAR(50))
BEGIN
	CALL Xs_CustomerPrice_Judge(PriceMainID, '删除', 0, 0);
	DELETE FROM Xs_CustomerPriceGrid WHERE Xs_CustomerPriceGrid.PriceMainID = PriceMainID;
	DELETE FROM Xs_CustomerPriceMain WHERE Xs_CustomerPriceMain.PriceMainID = PriceMainID;
END//

CREATE PROCEDURE Xs_CustomerPrice_Check(PriceMainID VARCHAR(50), Checker VARCHAR(20), CheckDate VARCHAR(30))
BEGIN
	CALL Xs_CustomerPrice_Judge(PriceMainID, '审核', 0, NULL);
	UPDATE Xs_CustomerPriceMain m SET m.Checker = Checker, m.CheckDate = CheckDate WHERE m.PriceMainID = PriceMainID;
END//

CREATE PROCEDURE Xs_CustomerPrice_AbandonCheck(PriceMainID VARCHAR(50))
BEGIN
	CALL Xs_CustomerPrice_Judge(PriceMainID, '弃审', 1, NULL);
	UPDATE Xs_CustomerPriceMain m SET m.Checker = NULL, m.CheckDate = NULL WHERE m.PriceMainID = PriceMainID;
END//

CREATE PROCEDURE Xs_CustomerPrice_Close(PriceMainID VARCHAR(50), Stoper VARCHAR(20))
BEGIN
	CALL Xs_CustomerPrice_Judge(PriceMainID, '关闭', NULL, 0);
	UPDATE Xs_CustomerPriceMain m SET m.Stoper = Stoper WHERE m.PriceMainID = PriceMainID;
END//

CREATE PROCEDURE Xs_CustomerPrice_Open(PriceMainID VARCHAR(50))
BEGIN
	CALL Xs_CustomerPrice_Judge(PriceMainID, '打开', NULL, 1);
	UPDATE Xs_CustomerPriceMain m SET m.Stoper = NULL WHERE m.PriceMainID = PriceMainID;
END//
DELIMITER ;

CREATE USER IF NOT EXISTS 'zenlerex'@'localhost' IDENTIFIED BY 'zenlerex';
GRANT ALL ON zenlerex.* TO 'zenlerex'@'localhost';
