#!/usr/bin/env bash
# Starts the SQL Server stand-in: PostgreSQL behind it, then the TDS listener in front of it.
#
#   start.sh [DATABASE [FILE.sql ...]] ...
#
# Each argument that does not end in .sql names a database (created if missing); each .sql
# argument after it is loaded into that database (psql, stop at the first error). Example:
#   start.sh RatingStore 004_MicrosoftMSITRatings/Sql/RatingStore.sql \
#            008_MicrosoftMSITDownloadTracker/Sql/DownloadTracker.sql stubs/SqlServer/eds.sql
#
# What it does: initialises (first time) and starts a PostgreSQL cluster in $PGDATA_DIR/data as
# the postgres user, on 127.0.0.1:$PG_PORT only (password login over TCP); creates the login role
# ratings/ratings (a superuser, who owns the databases and what the files create); then starts
# the stand-in (mono SqlServer.exe, built with `dotnet build` if missing) in the background on
# 127.0.0.1:$SQLSERVER_PORT, waits until it listens and writes its pid to $PGDATA_DIR/sqlserver.pid.
# Run it again to load more files: PostgreSQL keeps running and the stand-in is restarted.
# Logs: $PGDATA_DIR/postgres.log, $PGDATA_DIR/sqlserver.log. Stop both with stop.sh.
#
# Settings (environment):
#   PGDATA_DIR      folder for the cluster, logs and pid file   (default /tmp/backend-pg)
#   PG_PORT         PostgreSQL port                             (default 5433)
#   SQLSERVER_PORT  TDS port of the stand-in                    (default 14330)
#   SQLSERVER_EXE   the stand-in's SqlServer.exe                (default: this folder's build output)
#   SQLSERVER_TRACE=1  log every batch and RPC to sqlserver.log
# Clients connect with: Data Source=127.0.0.1,14330;Initial Catalog=RatingStore;User ID=ratings;Password=ratings
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
PGDATA_DIR="${PGDATA_DIR:-/tmp/backend-pg}"
PG_PORT="${PG_PORT:-5433}"
SQLSERVER_PORT="${SQLSERVER_PORT:-14330}"
PG_BIN="${PG_BIN:-$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1)}"
[ -x "$PG_BIN/pg_ctl" ] || { echo "start.sh: PostgreSQL server not found (apt-get install -y postgresql)" >&2; exit 1; }

# Run a PostgreSQL tool as the postgres user (or as ourselves when not root).
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

mkdir -p "$PGDATA_DIR"
[ "$(id -u)" = 0 ] && chown postgres "$PGDATA_DIR"
data="$PGDATA_DIR/data"
if [ ! -f "$data/PG_VERSION" ]; then
    pwfile="$(mktemp)"; echo postgres > "$pwfile"; chmod 644 "$pwfile"
    as_pg "$PG_BIN/initdb" -D "$data" -U postgres --auth-local=trust --auth-host=scram-sha-256 \
        --pwfile="$pwfile" -E UTF8 --locale=C.UTF-8 >/dev/null
    rm -f "$pwfile"
fi
if ! as_pg "$PG_BIN/pg_ctl" -D "$data" status >/dev/null 2>&1; then
    as_pg "$PG_BIN/pg_ctl" -D "$data" -l "$PGDATA_DIR/postgres.log" -w \
        -o "-c listen_addresses=127.0.0.1 -c port=$PG_PORT -c unix_socket_directories=$PGDATA_DIR" start >/dev/null
fi

psql_admin() { as_pg "$PG_BIN/psql" -h "$PGDATA_DIR" -p "$PG_PORT" -U postgres -d postgres -v ON_ERROR_STOP=1 -qAt "$@"; }
psql_admin -c "DO \$\$ BEGIN
    IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'ratings') THEN CREATE ROLE ratings LOGIN SUPERUSER PASSWORD 'ratings'; END IF;
END \$\$;"

db=""
for arg in "$@"; do
    if [[ "$arg" == *.sql ]]; then
        [ -n "$db" ] || { echo "start.sh: $arg comes before any database name" >&2; exit 1; }
        PGPASSWORD=ratings PGOPTIONS="-c client_min_messages=warning" "$PG_BIN/psql" -h 127.0.0.1 -p "$PG_PORT" -U ratings -d "$db" -v ON_ERROR_STOP=1 -q -f "$arg" >/dev/null
    else
        db="$arg"
        if [ -z "$(psql_admin -v name="$db" <<< "SELECT 1 FROM pg_database WHERE datname = :'name'")" ]; then
            psql_admin -v name="$db" <<< 'CREATE DATABASE :"name" OWNER ratings'
        fi
    fi
done

# The stand-in: restart it so it runs the current build.
"$here/stop.sh" --keep-postgres
if (exec 3<>"/dev/tcp/127.0.0.1/$SQLSERVER_PORT") 2>/dev/null; then
    echo "start.sh: port $SQLSERVER_PORT is already in use by another program" >&2; exit 1
fi
exe="${SQLSERVER_EXE:-}"
if [ -z "$exe" ]; then
    for c in "$here"/bin/{Release,Debug}/SqlServer.exe "$here"/bin/{Release,Debug}/net48/SqlServer.exe; do
        [ -f "$c" ] && { exe="$c"; break; }
    done
fi
if [ -z "$exe" ]; then
    dotnet build "$here/SqlServer.csproj" -nologo -v q >/dev/null
    exe="$(ls "$here"/bin/Debug/SqlServer.exe "$here"/bin/Debug/net48/SqlServer.exe 2>/dev/null | head -1)"
fi
SQLSERVER_PORT="$SQLSERVER_PORT" SQLSERVER_POSTGRES="Host=127.0.0.1;Port=$PG_PORT" \
    nohup mono "$exe" >>"$PGDATA_DIR/sqlserver.log" 2>&1 </dev/null &
echo $! > "$PGDATA_DIR/sqlserver.pid"
for _ in $(seq 1 150); do
    if (exec 3<>"/dev/tcp/127.0.0.1/$SQLSERVER_PORT") 2>/dev/null; then
        echo "SQL Server stand-in on 127.0.0.1:$SQLSERVER_PORT (pid $(cat "$PGDATA_DIR/sqlserver.pid")), PostgreSQL on 127.0.0.1:$PG_PORT"
        exit 0
    fi
    kill -0 "$(cat "$PGDATA_DIR/sqlserver.pid")" 2>/dev/null || break
    sleep 0.2
done
echo "start.sh: the stand-in did not start; see $PGDATA_DIR/sqlserver.log" >&2
tail -20 "$PGDATA_DIR/sqlserver.log" >&2
exit 1
