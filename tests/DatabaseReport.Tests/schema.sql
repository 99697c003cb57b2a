-- eLogger-style tables for the DatabaseReport tests: an id, update_tm and value columns; the
-- base table and its _day table.
CREATE USER IF NOT EXISTS 'report'@'127.0.0.1' IDENTIFIED BY 'report-pass';
GRANT ALL ON *.* TO 'report'@'127.0.0.1';
DROP DATABASE IF EXISTS elogger_test;
CREATE DATABASE elogger_test;
CREATE TABLE elogger_test.tank (id INT PRIMARY KEY, update_tm DATETIME, level DOUBLE, temp DOUBLE);
INSERT INTO elogger_test.tank VALUES
  (1, '2026-11-30 23:59:00', 1, 1),
  (4, '2026-12-03 08:00:00', 4.5, -2),
  (2, '2026-12-01 00:00:00', 2, 20),
  (3, '2026-12-02 12:30:00', 3, 21.5),
  (5, '2026-12-04 00:00:00', 5, 22);
CREATE TABLE elogger_test.tank_day (id INT PRIMARY KEY, update_tm DATETIME, level DOUBLE, temp DOUBLE);
INSERT INTO elogger_test.tank_day VALUES
  (1, '2026-12-01', 2.25, 20.5),
  (2, '2026-12-02', 3.5, 21);
DROP DATABASE IF EXISTS plant;
CREATE DATABASE plant;
CREATE TABLE plant.boiler (id INT PRIMARY KEY, update_tm DATETIME, pressure DOUBLE);
