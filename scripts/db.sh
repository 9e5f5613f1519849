#!/bin/bash
# The project's own PostgreSQL 15 server, standing in for the SQL Server database the product uses.
# Listens on 127.0.0.1:55432 only; data in run/pgdata (git-ignored); database, user and password "ldms".
# Loads stubs/OleDb/compat.sql (SQL Server dialect helpers), database/schema.sql and, with --sample,
# database/sample.sql. The database is rebuilt when one of those files (or the --sample choice) changes.
#   scripts/db.sh start [--sample] [--fresh]
#                                    start (initialise on first use), load the scripts if changed;
#                                    --fresh loads them again anyway (an empty database for a test run)
#   scripts/db.sh stop [--force]     stop the server, unless another live process that ran "start"
#                                    (e.g. a second test run) still uses it; --force stops it anyway
#   scripts/db.sh reset [--sample]   drop the database and load the scripts again (server left running)
#   scripts/db.sh status
set -e
cd "$(dirname "$0")/.."
ROOT=$(pwd)
BIN=/usr/lib/postgresql/15/bin
PORT=55432
RUN=$ROOT/run
DATA=$RUN/pgdata
SOCK=$RUN/pgsock
LOG=$RUN/postgres.log
STAMP=$RUN/pgdata.loaded
SCRIPTS="stubs/OleDb/compat.sql database/schema.sql"
SAMPLE=0; FRESH=0
for a in "$@"; do
  [ "$a" = "--sample" ] && SAMPLE=1
  [ "$a" = "--fresh" ] && FRESH=1
done
[ $SAMPLE = 1 ] && SCRIPTS="$SCRIPTS database/sample.sql"

# The server refuses to run as root: run it as the postgres user then.
if [ "$(id -u)" = 0 ]; then PGUSER_OS=postgres; else PGUSER_OS=$(id -un); fi
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
psql_admin() { PGOPTIONS="-c client_min_messages=warning" as_pg "$BIN/psql" -X -q -h "$SOCK" -p $PORT -U "$PGUSER_OS" -v ON_ERROR_STOP=1 "$@"; }
running() { [ -f "$DATA/postmaster.pid" ] && as_pg "$BIN/pg_ctl" -D "$DATA" status >/dev/null 2>&1; }

init_cluster() {
  mkdir -p "$RUN" "$SOCK"
  if [ ! -f "$DATA/PG_VERSION" ]; then
    mkdir -p "$DATA"
    chown "$PGUSER_OS" "$DATA" "$SOCK"
    chmod 700 "$DATA"
    as_pg "$BIN/initdb" -D "$DATA" -U "$PGUSER_OS" -E UTF8 --locale=C.UTF-8 \
      --auth-local=peer --auth-host=scram-sha-256 >"$RUN/initdb.log"
    cat >>"$DATA/postgresql.conf" <<CONF
listen_addresses = '127.0.0.1'
port = $PORT
unix_socket_directories = '$SOCK'
fsync = off
synchronous_commit = off
full_page_writes = off
CONF
  fi
  chown "$PGUSER_OS" "$SOCK"
  touch "$LOG"; chown "$PGUSER_OS" "$LOG"
}

start_server() {
  init_cluster
  # fd 9 (the lock) is closed for the server, or it would hold the lock for as long as it runs.
  running || as_pg "$BIN/pg_ctl" -D "$DATA" -l "$LOG" -w -t 60 start >/dev/null 9>&-
}

load_db() {
  psql_admin -d postgres <<SQL
DO \$\$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'ldms') THEN
    CREATE ROLE ldms LOGIN PASSWORD 'ldms';
  END IF;
END \$\$;
SQL
  psql_admin -d postgres -c "DROP DATABASE IF EXISTS ldms WITH (FORCE)"
  psql_admin -d postgres -c "CREATE DATABASE ldms OWNER ldms ENCODING 'UTF8'"
  # dbo is the schema the SQL Server names use (dbo.Table); public keeps PostgreSQL's own extensions.
  psql_admin -d ldms -c "CREATE SCHEMA dbo AUTHORIZATION ldms" \
    -c "ALTER DATABASE ldms SET search_path = dbo, public" \
    -c "ALTER ROLE ldms SET search_path = dbo, public"
  for f in $SCRIPTS; do
    [ -f "$f" ] || continue
    # Loaded as ldms over TCP so that every table belongs to the program's user.
    PGPASSWORD=ldms PGOPTIONS="-c client_min_messages=warning" "$BIN/psql" -X -q -h 127.0.0.1 -p $PORT -U ldms -d ldms -v ON_ERROR_STOP=1 -f "$f" >/dev/null \
      || { echo "db.sh: loading $f failed" >&2; return 1; }
  done
  # Sample rows carry their ids: every serial id then continues after the highest one.
  PGPASSWORD=ldms "$BIN/psql" -X -q -h 127.0.0.1 -p $PORT -U ldms -d ldms -v ON_ERROR_STOP=1 >/dev/null <<'SQL'
DO $$
DECLARE r record;
BEGIN
  FOR r IN SELECT table_name, column_name, pg_get_serial_sequence('dbo.' || table_name, column_name) AS seq
           FROM information_schema.columns WHERE table_schema = 'dbo'
             AND pg_get_serial_sequence('dbo.' || table_name, column_name) IS NOT NULL
  LOOP
    EXECUTE format('SELECT setval(%L, COALESCE((SELECT MAX(%I) FROM %I), 0) + 1, false)', r.seq, r.column_name, r.table_name);
  END LOOP;
END $$;
SQL
}

# Processes that ran "start" (the caller's pid) and have not yet run "stop".
HOLDERS=$RUN/db.holders
live_holders() {
  [ -f "$HOLDERS" ] || return 0
  while read -r p; do
    if [ "$p" != "$1" ] && kill -0 "$p" 2>/dev/null; then echo "$p"; fi
  done <"$HOLDERS" | sort -u
}

wanted_stamp() { { echo "sample=$SAMPLE"; for f in $SCRIPTS; do [ -f "$f" ] && md5sum "$f"; done; } | md5sum | cut -d' ' -f1; }

# The OleDb replacement (stubs/OleDb) connects through unixODBC's "PostgreSQL Unicode" driver,
# which the odbc-postgresql package registers; register it from the package's template if missing.
odbc_driver() {
  odbcinst -q -d -n "PostgreSQL Unicode" >/dev/null 2>&1 && return 0
  [ -f /usr/share/psqlodbc/odbcinst.ini.template ] && odbcinst -i -d -f /usr/share/psqlodbc/odbcinst.ini.template >/dev/null 2>&1 \
    || echo "db.sh: ODBC driver \"PostgreSQL Unicode\" is not registered (install odbc-postgresql)" >&2
}

mkdir -p "$RUN"
exec 9>"$RUN/db.lock"
flock 9
case "$1" in
  start)
    odbc_driver
    start_server
    W=$(wanted_stamp)
    if [ $FRESH = 1 ] || [ "$(cat "$STAMP" 2>/dev/null)" != "$W" ]; then
      rm -f "$STAMP"; load_db; echo "$W" >"$STAMP"
    fi
    { live_holders "$PPID"; echo "$PPID"; } >"$HOLDERS.new"; mv "$HOLDERS.new" "$HOLDERS"
    echo "PostgreSQL on 127.0.0.1:$PORT, database ldms (user ldms/ldms)"
    ;;
  reset)
    start_server
    rm -f "$STAMP"; load_db; wanted_stamp >"$STAMP"
    echo "database ldms reloaded"
    ;;
  stop)
    OTHERS=$(live_holders "$PPID" | tr '\n' ' ')
    if [ -n "$OTHERS" ] && [ "$2" != "--force" ]; then
      echo "$OTHERS" | tr ' ' '\n' | grep . >"$HOLDERS"
      echo "PostgreSQL left running: still used by pid(s) $OTHERS(stop --force stops it)"
      exit 0
    fi
    rm -f "$HOLDERS"
    if running; then as_pg "$BIN/pg_ctl" -D "$DATA" -m fast -w stop >/dev/null; fi
    echo "PostgreSQL stopped"
    ;;
  status)
    if running; then echo "running on 127.0.0.1:$PORT"; else echo "stopped"; exit 3; fi
    ;;
  *) echo "usage: $0 start|stop|reset|status [--sample]" >&2; exit 2 ;;
esac
