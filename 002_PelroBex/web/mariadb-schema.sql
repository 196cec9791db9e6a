-- The example application's table on MariaDB, with one item to show at /item/view/1.do.
CREATE TABLE IF NOT EXISTS item (id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY, modified DATETIME NOT NULL,
  Name VARCHAR(100) NULL, Quantity INT NOT NULL DEFAULT 0);
INSERT IGNORE INTO item (id, modified, Name, Quantity) VALUES (1, NOW(), 'hammer', 3);
