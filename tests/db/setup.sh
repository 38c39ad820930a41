#!/bin/sh
# Creates the test databases the tests use: database pgtest with user pgtest (password
# pgtest) on the local MariaDB (port 3306) and PostgreSQL (port 5432), each with the tables
# customers and orders and the view customer_orders. Idempotent: the tables and the view are
# dropped and made again. Run as root with both services started.
set -e

mariadb -u root <<'SQL'
CREATE DATABASE IF NOT EXISTS pgtest;
CREATE USER IF NOT EXISTS 'pgtest'@'localhost' IDENTIFIED BY 'pgtest';
GRANT ALL PRIVILEGES ON pgtest.* TO 'pgtest'@'localhost';
FLUSH PRIVILEGES;
USE pgtest;
DROP VIEW IF EXISTS customer_orders;
DROP TABLE IF EXISTS orders;
DROP TABLE IF EXISTS customers;
CREATE TABLE customers (
	id INT AUTO_INCREMENT PRIMARY KEY,
	name VARCHAR(50) NOT NULL,
	credit DECIMAL(10,2),
	joined DATE,
	status ENUM('active','inactive') DEFAULT 'active'
);
CREATE TABLE orders (
	id INT AUTO_INCREMENT PRIMARY KEY,
	customer_id INT NOT NULL,
	amount DECIMAL(10,2),
	ordered DATE,
	FOREIGN KEY (customer_id) REFERENCES customers(id)
);
CREATE VIEW customer_orders AS
	SELECT c.id AS customer_id, c.name, o.id AS order_id, o.amount, o.ordered
	FROM customers c JOIN orders o ON o.customer_id = c.id;
INSERT INTO customers (name, credit, joined, status) VALUES ('Alice', 100.00, '2024-01-02', 'active'), ('Bob', 50.50, '2024-02-03', 'inactive');
INSERT INTO orders (customer_id, amount, ordered) VALUES (1, 20.00, '2024-03-01'), (1, 5.25, '2024-03-02'), (2, 9.99, '2024-03-03');
SQL

su postgres -c "psql -v ON_ERROR_STOP=1 -q" <<'SQL'
DO $$ BEGIN
	IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'pgtest') THEN
		CREATE ROLE pgtest LOGIN PASSWORD 'pgtest';
	END IF;
END $$;
SELECT 'CREATE DATABASE pgtest OWNER pgtest' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'pgtest')\gexec
SQL

su postgres -c "psql -v ON_ERROR_STOP=1 -q -d pgtest" <<'SQL'
SET client_min_messages = warning;
SET ROLE pgtest;
DROP VIEW IF EXISTS customer_orders;
DROP TABLE IF EXISTS orders;
DROP TABLE IF EXISTS customers;
DROP TYPE IF EXISTS customer_status;
CREATE TYPE customer_status AS ENUM ('active', 'inactive');
CREATE TABLE customers (
	id SERIAL PRIMARY KEY,
	name VARCHAR(50) NOT NULL,
	credit DECIMAL(10,2),
	joined DATE,
	status customer_status DEFAULT 'active'
);
CREATE TABLE orders (
	id SERIAL PRIMARY KEY,
	customer_id INT NOT NULL REFERENCES customers(id),
	amount DECIMAL(10,2),
	ordered DATE
);
CREATE VIEW customer_orders AS
	SELECT c.id AS customer_id, c.name, o.id AS order_id, o.amount, o.ordered
	FROM customers c JOIN orders o ON o.customer_id = c.id;
INSERT INTO customers (name, credit, joined, status) VALUES ('Alice', 100.00, '2024-01-02', 'active'), ('Bob', 50.50, '2024-02-03', 'inactive');
INSERT INTO orders (customer_id, amount, ordered) VALUES (1, 20.00, '2024-03-01'), (1, 5.25, '2024-03-02'), (2, 9.99, '2024-03-03');
SQL
echo "test databases ready"
