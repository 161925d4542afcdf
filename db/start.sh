#!/usr/bin/env bash
# Starts MariaDB on localhost when it isn't up (installing Debian's mariadb-server when absent),
# creates the databases and the login that db/connections.json names, and loads the schema:
# db/single.sql into the single database, db/tenant.sql into the multi-tenant ones, and the
# entity tables of example/ and tests/ into all of them.
set -euo pipefail
shopt -s nullglob
cd "$(dirname "$0")/.."

if ! dpkg -s mariadb-server >/dev/null 2>&1; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start || (mysqld_safe >/dev/null 2>&1 &)
  for _ in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi

mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS belte_main;
CREATE DATABASE IF NOT EXISTS belte_tenant;
CREATE DATABASE IF NOT EXISTS belte_tenant_b;
CREATE USER IF NOT EXISTS 'belte'@'localhost' IDENTIFIED BY 'belte';
GRANT ALL ON belte_main.* TO 'belte'@'localhost';
GRANT ALL ON belte_tenant.* TO 'belte'@'localhost';
GRANT ALL ON belte_tenant_b.* TO 'belte'@'localhost';
SQL

for database in belte_main belte_tenant belte_tenant_b; do
  schema=db/tenant.sql
  [ "$database" = belte_main ] && schema=db/single.sql
  cat "$schema" example/*.sql tests/*.sql | mariadb "$database"
done
