-- System codes of a multi-tenant database: one settings row per tenant and table name.
CREATE TABLE IF NOT EXISTS S_SystemCode (
  TenantId     VARCHAR(64) NOT NULL,
  TableName    VARCHAR(64) NOT NULL,
  Prefix       VARCHAR(32) NOT NULL DEFAULT '',
  Serial       INT         NOT NULL DEFAULT 0,
  SerialLength INT         NOT NULL DEFAULT 4,
  PRIMARY KEY (TenantId, TableName)
);

DELIMITER //
-- Advances the tenant's serial for the table and returns the prefix followed by the zero-padded
-- serial; a tenant and table with no settings row leave returnValue NULL.
CREATE OR REPLACE PROCEDURE sp_S_SystemCode_Create(IN tableNameValue VARCHAR(64), IN tenantIdValue VARCHAR(64), OUT returnValue VARCHAR(100))
BEGIN
  UPDATE S_SystemCode SET Serial = Serial + 1 WHERE TenantId = tenantIdValue AND TableName = tableNameValue;
  SET returnValue = (SELECT CONCAT(Prefix, LPAD(Serial, GREATEST(SerialLength, LENGTH(Serial)), '0'))
                     FROM S_SystemCode WHERE TenantId = tenantIdValue AND TableName = tableNameValue);
END //
DELIMITER ;
