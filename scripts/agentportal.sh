#!/bin/bash
# Starts and stops the agent portal service (001) under mono-service, and the stand-ins its jobs reach.
#   scripts/agentportal.sh start|stop        the service; stubs/bin (ping.exe, tracert.exe) is put on its PATH
#   scripts/agentportal.sh stubs start|stop  SNMP device (snmpd, udp 127.0.0.1:16161) and agent web server (127.0.0.1:19595)
cd "$(dirname "$0")/.." || exit 1
ROOT=$(pwd); RUN=$ROOT/run; mkdir -p "$RUN"
BIN=$ROOT/001_CyviViaAgentPortal/bin/Debug/net48
LOCK=$RUN/agentportal.lock

stop_pid() { # pidfile
  [ -s "$1" ] || return 0
  local pid; pid=$(cat "$1")
  kill "$pid" 2>/dev/null
  for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
  rm -f "$1"
}

case "$1 $2" in
  "start ")
    [ -f "$BIN/AgentPortal.exe" ] || dotnet build 001_CyviViaAgentPortal/AgentPortal.csproj -nologo -v q || exit 1
    PATH=$ROOT/stubs/bin:$PATH mono-service -l:"$LOCK" -d:"$BIN" -m:AgentPortal AgentPortal.exe || exit 1
    for _ in $(seq 50); do [ -s "$LOCK" ] && break; sleep 0.2; done
    sleep 1; echo "agent portal started (pid $(cat "$LOCK"))" ;;
  "stop ")
    stop_pid "$LOCK"; echo "agent portal stopped" ;;
  "stubs start")
    snmpd -C -c "$ROOT/stubs/snmpd/snmpd.conf" -Lf "$RUN/snmpd.log" -p "$RUN/snmpd.pid" udp:127.0.0.1:16161
    python3 stubs/AgentWeb/agentweb.py 19595 2>"$RUN/agentweb.log" & echo $! > "$RUN/agentweb.pid"
    sleep 1; echo "snmpd on udp:127.0.0.1:16161, agent web on 127.0.0.1:19595" ;;
  "stubs stop")
    stop_pid "$RUN/snmpd.pid"; stop_pid "$RUN/agentweb.pid"; echo "stand-ins stopped" ;;
  *) echo "usage: $0 start|stop | stubs start|stop"; exit 2 ;;
esac
