-- The example's table, and its system-code settings: db/start.sh loads this into every database.
CREATE TABLE IF NOT EXISTS Product (
  Id        VARCHAR(32) NOT NULL PRIMARY KEY,
  Name      VARCHAR(64) NOT NULL,
  Qty       INT         NOT NULL DEFAULT 0,
  is_delete INT         NOT NULL DEFAULT 0
);

DELIMITER //
BEGIN NOT ATOMIC
  IF DATABASE() = 'belte_main' THEN
    INSERT IGNORE INTO S_SystemCode (TableName, Prefix, SerialLength) VALUES ('Product', 'P', 5);
  ELSE
    INSERT IGNORE INTO S_SystemCode (TenantId, TableName, Prefix, SerialLength) VALUES ('A', 'Product', 'A-P', 5);
  END IF;
END //
DELIMITER ;
