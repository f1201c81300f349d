#!/usr/bin/env bash
# Starts the PostgreSQL 15 cluster that stands in for the product's database server, creates the
# role and database of src/App.config's connection string when missing, and applies db/schema.sql.
set -eu
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql-15
fi
pg_lsclusters -h | grep -q '^15 main ' || pg_createcluster 15 main
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start

connection=$(grep -o 'connectionString="[^"]*"' ../src/App.config)
setting() { sed -n "s/.*[\";]$1=\([^;\"]*\).*/\1/p" <<<"$connection"; }
export PGHOST=$(setting Host) PGPORT=$(setting Port) PGDATABASE=$(setting Database) PGUSER=$(setting Username) PGPASSWORD=$(setting Password)
# After a crash, start returns before recovery is over: wait until the server takes connections.
for attempt in $(seq 30); do pg_isready -q -h /var/run/postgresql && break; sleep 1; done

runuser -u postgres -- psql -h /var/run/postgresql -U postgres -d postgres -qX -v ON_ERROR_STOP=1 -v role="$PGUSER" -v password="$PGPASSWORD" -v database="$PGDATABASE" <<'SQL'
SELECT format('CREATE ROLE %I LOGIN PASSWORD %L', :'role', :'password') WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = :'role')
\gexec
SELECT format('CREATE DATABASE %I OWNER %I', :'database', :'role') WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = :'database')
\gexec
SQL
PGOPTIONS=--client-min-messages=warning psql -qX -v ON_ERROR_STOP=1 -f schema.sql
