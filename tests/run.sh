#!/usr/bin/env bash
# Runs the tests: installs PostgreSQL when it is missing, starts it unless it answers, creates the tests' role,
# database and table (each step safe to repeat), then builds and runs the test project.
set -euo pipefail
cd "$(dirname "$0")/.."

command -v pg_ctlcluster >/dev/null || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql; }
[ -d /etc/postgresql/15/main ] || pg_createcluster 15 main
# A lock file left by a server that no longer runs (or whose PID another process now holds) is removed first.
pg_isready -q || {
  pid=$(head -n1 /var/lib/postgresql/15/main/postmaster.pid 2>/dev/null || true)
  grep -qs postgres "/proc/$pid/cmdline" || rm -f /var/lib/postgresql/15/main/postmaster.pid /var/run/postgresql/.s.PGSQL.5432.lock
  pg_ctlcluster 15 main start
}

as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -tAc "$1"; }
[ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'quabemex'")" = 1 ] ||
  as_postgres "CREATE ROLE quabemex LOGIN PASSWORD 'quabemex'"
[ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'quabemex'")" = 1 ] ||
  as_postgres "CREATE DATABASE quabemex OWNER quabemex"
PGPASSWORD=quabemex PGOPTIONS="-c client_min_messages=warning" psql -h localhost -U quabemex -d quabemex -v ON_ERROR_STOP=1 -q <<'SQL'
CREATE TABLE IF NOT EXISTS item (id integer PRIMARY KEY, name text NOT NULL, price numeric(8,2));
INSERT INTO item VALUES (1, 'Anchor', 12.50), (2, 'Bolt', 0.75), (3, 'Chain', 40.00) ON CONFLICT (id) DO NOTHING;
SQL

dotnet test tests/QuabeMex.Tests
