#!/usr/bin/env bash
# Starts the salary database: installs Debian's postgresql when it is missing, runs a server as
# user postgres on 127.0.0.1:5432 with its data under /tmp (trust authentication), creates the
# database "salary" and loads db/schema.sql and db/seed.sql into it (anew on every run).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
data=/tmp/salary-pgdata

bindir() { ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1; }
if [ -z "$(bindir)" ] || [ ! -x "$(bindir)/postgres" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
    # The package may start its own cluster on 5432: stop it, this script runs its own.
    if command -v pg_lsclusters >/dev/null; then
        pg_lsclusters -h | awk '$4 == "online" { print $1, $2 }' | while read -r v c; do pg_ctlcluster "$v" "$c" stop || true; done
    fi
fi
bin=$(bindir)

if [ ! -f "$data/PG_VERSION" ]; then
    mkdir -p "$data"
    chown postgres:postgres "$data"
    su postgres -c "$bin/initdb -D $data -U postgres --auth=trust -E UTF8 --locale=C.UTF-8" >/dev/null
fi
if ! "$bin/pg_isready" -q -h 127.0.0.1 -p 5432 -U postgres; then
    # Nothing answers: a server that did not stop (its machine was copied while it ran) leaves lock
    # files naming a process that is gone or is now another one, and this server would not start.
    rm -f "$data/postmaster.pid" /tmp/.s.PGSQL.5432.lock
    su postgres -c "$bin/pg_ctl -D $data -l /tmp/salary-pg.log -o '-h 127.0.0.1 -p 5432 -k /tmp' -w start" >/dev/null \
        || { tail -n 20 /tmp/salary-pg.log; exit 1; }
fi

psql="psql -h 127.0.0.1 -p 5432 -U postgres -v ON_ERROR_STOP=1 -q"
if [ -z "$($psql -d postgres -tAc "select 1 from pg_database where datname = 'salary'")" ]; then
    $psql -d postgres -c "create database salary"
fi
$psql -d salary -f "$here/schema.sql" -f "$here/seed.sql"
echo "salary database ready on 127.0.0.1:5432"
