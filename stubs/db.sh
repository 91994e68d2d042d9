#!/bin/sh
# Stand-in for the Welririx 8 framework's database server (the host's), which is not part of this
# project: starts a throwaway PostgreSQL 15 cluster outside the checkout on 127.0.0.1:54329, makes
# the database welririx from schema.sql and sample.sql, and does nothing where it already runs.
set -e
here=$(cd "$(dirname "$0")" && pwd)
data=${WELRIRIX_PGDATA:-/tmp/welririx-pg}
port=54329
bin=/usr/lib/postgresql/15/bin
run() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
psql() { run $bin/psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p $port -U postgres "$@"; }
if run $bin/pg_isready -q -h 127.0.0.1 -p $port; then exit 0; fi
if [ ! -s "$data/PG_VERSION" ]; then
    mkdir -p "$data"
    if [ "$(id -u)" = 0 ]; then chown postgres "$data"; fi
    run $bin/initdb -D "$data" -U postgres -A trust >/dev/null
fi
run $bin/pg_ctl -D "$data" -l "$data/log" -w -s -o "-p $port -k $data -c listen_addresses=127.0.0.1" start
if [ -z "$(psql -tAc "SELECT 1 FROM pg_database WHERE datname = 'welririx'")" ]; then
    psql -c "CREATE DATABASE welririx"
    cat "$here/schema.sql" "$here/sample.sql" | psql -d welririx
fi
