#!/bin/bash
# The directory server the ERP console's LDAP wizard reads (a Windows domain controller in the
# product's setting): Debian's slapd, run as the current user with its own config and data under
# run/ldap, listening on ldap://127.0.0.1:PORT only (default 13389, or $LDAP_PORT).
# Schema stand-in: stubs/slapd/ad.schema; tree: database/ldap-sample.ldif (naming context
# DC=erp,DC=local; bind user "CN=ERP Sync,CN=Users,DC=erp,DC=local", password "erp-sync").
# The data is loaded again when the LDIF or the schema changes.
#   scripts/ldap.sh start [port] | stop | status
cd "$(dirname "$0")/.." || exit 1
ROOT=$(pwd)
RUN=$ROOT/run/ldap
PORT=${2:-${LDAP_PORT:-13389}}
LDIF=$ROOT/database/ldap-sample.ldif
SCHEMA=$ROOT/stubs/slapd/ad.schema
SUFFIX=$(sed -n 's/^dn: *//p' "$LDIF" | head -1)

running() { [ -f "$RUN/slapd.pid" ] && kill -0 "$(cat "$RUN/slapd.pid")" 2>/dev/null; }

write_conf() {
  mkdir -p "$RUN/data"
  printf 'dn:\ndefaultNamingContext: %s\n' "$SUFFIX" >"$RUN/rootdse.ldif"
  cat >"$RUN/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include $SCHEMA
pidfile $RUN/slapd.pid
argsfile $RUN/slapd.args
modulepath /usr/lib/ldap
moduleload back_mdb
rootDSE $RUN/rootdse.ldif
# A search from the server root starts at the naming context, as a bind to "LDAP://server" does there.
defaultsearchbase "$SUFFIX"
database mdb
maxsize 10485760
suffix "$SUFFIX"
directory $RUN/data
access to attrs=userPassword by anonymous auth by self read by * none
access to * by * read
CONF
}

case "$1" in
  start)
    running && { echo "slapd already running ($(cat "$RUN/slapd.args" 2>/dev/null))"; exit 0; }
    write_conf
    STAMP=$(cat "$LDIF" "$SCHEMA" | md5sum | cut -d' ' -f1)
    if [ "$(cat "$RUN/loaded" 2>/dev/null)" != "$STAMP" ]; then
      rm -f "$RUN"/data/*
      /usr/sbin/slapadd -q -f "$RUN/slapd.conf" -l "$LDIF" || exit 1
      echo "$STAMP" >"$RUN/loaded"
    fi
    /usr/sbin/slapd -f "$RUN/slapd.conf" -h "ldap://127.0.0.1:$PORT/" || exit 1
    for i in $(seq 50); do
      ldapsearch -x -LLL -H "ldap://127.0.0.1:$PORT/" -b "" -s base defaultNamingContext >/dev/null 2>&1 && { echo "slapd on ldap://127.0.0.1:$PORT/ ($SUFFIX)"; exit 0; }
      sleep 0.1
    done
    echo "slapd did not answer on port $PORT" >&2; exit 1 ;;
  stop)
    running || { echo "slapd not running"; exit 0; }
    PID=$(cat "$RUN/slapd.pid"); kill "$PID"
    for i in $(seq 50); do kill -0 "$PID" 2>/dev/null || break; sleep 0.1; done
    echo "slapd stopped" ;;
  status)
    running && echo "slapd running (pid $(cat "$RUN/slapd.pid"))" || { echo "slapd not running"; exit 1; } ;;
  *)
    echo "usage: $0 start [port] | stop | status" >&2; exit 2 ;;
esac
