#!/bin/bash
# Stand-in for SQL Server's host: starts Debian's PostgreSQL (installing it where it is missing), sets the
# password that TdsServer uses, creates Preactor's database "interface" and loads schema.sql. Runs as root;
# may be run again.
set -e
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update && apt-get install -y postgresql
fi
version=$(ls /etc/postgresql | sort -V | tail -1)
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'interface'\"" | grep -q 1 \
    || su postgres -c "createdb interface"
su postgres -c "PGOPTIONS=--client-min-messages=warning psql -q -v ON_ERROR_STOP=1 -d interface" < schema.sql
