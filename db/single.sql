-- System codes of the single database: one settings row per table name.
CREATE TABLE IF NOT EXISTS S_SystemCode (
  TableName    VARCHAR(64) NOT NULL PRIMARY KEY,
  Prefix       VARCHAR(32) NOT NULL DEFAULT '',
  Serial       INT         NOT NULL DEFAULT 0,
  SerialLength INT         NOT NULL DEFAULT 4
);

DELIMITER //
-- Advances the table's serial and returns the prefix followed by the zero-padded serial;
-- a table with no settings row leaves returnValue NULL.
CREATE OR REPLACE PROCEDURE sp_S_SystemCode_Create(IN tableNameValue VARCHAR(64), OUT returnValue VARCHAR(100))
BEGIN
  UPDATE S_SystemCode SET Serial = Serial + 1 WHERE TableName = tableNameValue;
  SET returnValue = (SELECT CONCAT(Prefix, LPAD(Serial, GREATEST(SerialLength, LENGTH(Serial)), '0'))
                     FROM S_SystemCode WHERE TableName = tableNameValue);
END //
DELIMITER ;
