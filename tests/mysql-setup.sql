-- The database and user the MySQL data access test connects with (see README).
CREATE DATABASE IF NOT EXISTS elvitor_test;
CREATE USER IF NOT EXISTS 'elvitor'@'localhost' IDENTIFIED BY 'elvitor';
GRANT ALL PRIVILEGES ON elvitor_test.* TO 'elvitor'@'localhost';
FLUSH PRIVILEGES;
