#!/bin/bash
# Starts/stops the SMTP sink (stubs/SmtpSink/smtpsink.py), the stand-in for the mail server:
# it listens on 127.0.0.1 and stores each message it receives as a .eml file in run/mail.
#   scripts/smtpsink.sh start [port]   default port 2525 (MPEmail only sends to ports 25, 465 and 587:
#                                      use "start 587" for it, as root)
#   scripts/smtpsink.sh stop
set -e
cd "$(dirname "$0")/.."
RUN=run
PIDFILE=$RUN/smtpsink.pid
mkdir -p "$RUN/mail"
running() { [ -f "$PIDFILE" ] && kill -0 "$(cat "$PIDFILE")" 2>/dev/null; }
case "$1" in
  start)
    PORT=${2:-2525}
    if running; then echo "SMTP sink already running (pid $(cat "$PIDFILE"))"; exit 0; fi
    nohup python3 stubs/SmtpSink/smtpsink.py --port "$PORT" --dir "$RUN/mail" >"$RUN/smtpsink.log" 2>&1 &
    echo $! >"$PIDFILE"
    for i in $(seq 50); do
      grep -q "SMTP sink on" "$RUN/smtpsink.log" 2>/dev/null && break
      running || { cat "$RUN/smtpsink.log" >&2; rm -f "$PIDFILE"; exit 1; }
      sleep 0.1
    done
    echo "SMTP sink on 127.0.0.1:$PORT, messages in $RUN/mail"
    ;;
  stop)
    if running; then kill "$(cat "$PIDFILE")"; fi
    rm -f "$PIDFILE"
    echo "SMTP sink stopped"
    ;;
  *) echo "usage: $0 start [port] | stop" >&2; exit 2 ;;
esac
