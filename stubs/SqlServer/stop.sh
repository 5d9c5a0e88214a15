#!/usr/bin/env bash
# Stops the SQL Server stand-in started by start.sh, then its PostgreSQL cluster.
#   stop.sh [--keep-postgres]      (same PGDATA_DIR and PG_BIN settings as start.sh)
set -uo pipefail

PGDATA_DIR="${PGDATA_DIR:-/tmp/backend-pg}"
PG_BIN="${PG_BIN:-$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1)}"
pidfile="$PGDATA_DIR/sqlserver.pid"

if [ -f "$pidfile" ]; then
    pid="$(cat "$pidfile")"
    if kill "$pid" 2>/dev/null; then
        for _ in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
        kill -9 "$pid" 2>/dev/null || true
    fi
    rm -f "$pidfile"
fi

if [ "${1:-}" != "--keep-postgres" ] && [ -f "$PGDATA_DIR/data/PG_VERSION" ]; then
    if [ "$(id -u)" = 0 ]; then
        runuser -u postgres -- "$PG_BIN/pg_ctl" -D "$PGDATA_DIR/data" -m fast stop >/dev/null 2>&1 || true
    else
        "$PG_BIN/pg_ctl" -D "$PGDATA_DIR/data" -m fast stop >/dev/null 2>&1 || true
    fi
fi
exit 0
