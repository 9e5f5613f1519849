#!/bin/bash
# Starts/stops the suite's command dispatcher (CyviVia.ManagementSuite/Dispatcher), which runs the
# queued patch-automation commands of part 005 when due. Needs the database (scripts/db.sh start).
# Output in run/dispatcher.log.
#   scripts/dispatcher.sh start
#   scripts/dispatcher.sh stop      sends it STOP (udp 127.0.0.1:19597), kills it if still running after 15 s
set -e
cd "$(dirname "$0")/.."
RUN=run
PIDFILE=$RUN/dispatcher.pid
EXE=CyviVia.ManagementSuite/Dispatcher/bin/Debug/net48/CyviVia.ManagementSuite.Dispatcher.exe
mkdir -p "$RUN"
running() { [ -f "$PIDFILE" ] && kill -0 "$(cat "$PIDFILE")" 2>/dev/null; }
case "$1" in
  start)
    if running; then echo "dispatcher already running (pid $(cat "$PIDFILE"))"; exit 0; fi
    [ -f "$EXE" ] || dotnet build CyviVia.ManagementSuite/Dispatcher/CyviVia.ManagementSuite.Dispatcher.csproj -v q >/dev/null
    (cd "$(dirname "$EXE")" && MONO_IOMAP=all exec nohup mono "$(basename "$EXE")") >"$RUN/dispatcher.log" 2>&1 &
    echo $! >"$PIDFILE"
    for i in $(seq 100); do
      grep -q "dispatcher running" "$RUN/dispatcher.log" 2>/dev/null && break
      running || { cat "$RUN/dispatcher.log" >&2; rm -f "$PIDFILE"; exit 1; }
      sleep 0.1
    done
    echo "dispatcher started (pid $(cat "$PIDFILE")), log in $RUN/dispatcher.log"
    ;;
  stop)
    if running; then
      echo -n STOP >/dev/udp/127.0.0.1/19597 || true
      for i in $(seq 150); do running || break; sleep 0.1; done
      running && kill "$(cat "$PIDFILE")"
    fi
    rm -f "$PIDFILE"
    echo "dispatcher stopped"
    ;;
  *) echo "usage: $0 start | stop" >&2; exit 2 ;;
esac
