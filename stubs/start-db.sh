#!/bin/bash
# Stands in for the store's SQL Server: starts the machine's PostgreSQL 15 and lays a fresh
# database, tenderview, from stubs/schema.sql. Its connection string for the tests and the example:
#   Host=127.0.0.1;Username=tenderview;Password=tenderview;Database=tenderview
set -e
cd "$(dirname "$0")"
if [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
    apt-get update && apt-get install -y postgresql-15
fi
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
SET client_min_messages = warning;
DROP DATABASE IF EXISTS tenderview WITH (FORCE);
DROP ROLE IF EXISTS tenderview;
CREATE ROLE tenderview LOGIN PASSWORD 'tenderview';
CREATE DATABASE tenderview OWNER tenderview;
SQL
PGPASSWORD=tenderview psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U tenderview -d tenderview -f schema.sql
echo "SQL Server's stand-in is up: Host=127.0.0.1;Username=tenderview;Password=tenderview;Database=tenderview"
