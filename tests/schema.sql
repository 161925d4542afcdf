-- The tests' entity table; db/start.sh loads it into every database.
CREATE TABLE IF NOT EXISTS Material (
  Id        VARCHAR(64) NOT NULL PRIMARY KEY,
  Batch     VARCHAR(64) NOT NULL,
  Name      VARCHAR(64),
  Sort      INT         NOT NULL DEFAULT 0,
  Remark    VARCHAR(64),
  is_delete INT         NOT NULL DEFAULT 0,
  IsDeleted INT         NOT NULL DEFAULT 0
);
