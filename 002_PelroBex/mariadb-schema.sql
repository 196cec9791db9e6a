-- The framework's own tables on MariaDB: sequences (Autonumber), counter events
-- (CounterEventBroker) and the audit log (Logger, LogBroker).
CREATE TABLE IF NOT EXISTS sequence (name VARCHAR(50) NOT NULL PRIMARY KEY, nextId BIGINT NOT NULL);
CREATE TABLE IF NOT EXISTS counterEvent (id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY, modified DATETIME NOT NULL,
  originatingHost VARCHAR(100) NULL, originatingClass VARCHAR(200) NULL, context VARCHAR(200) NULL, counter VARCHAR(100) NULL, value BIGINT NOT NULL);
CREATE TABLE IF NOT EXISTS log (id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY, modified DATETIME NOT NULL, action INT NOT NULL,
  objectType VARCHAR(200) NULL, objectId BIGINT NOT NULL, created DATETIME NOT NULL, userId BIGINT NOT NULL,
  serialisedNewObject TEXT NULL, serialisedOldObject TEXT NULL, filename VARCHAR(255) NULL, rawQuery TEXT NULL);
