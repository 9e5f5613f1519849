#!/bin/bash
# The report web site (003 with the SLM reports of 007), served by the stand-in web host (stubs/WebHost)
# on 127.0.0.1 under /report/ (where the site sits on the core's web server), with the database stand-in and its
# sample rows; stubs/CoreSetup records the reporting login.
#   scripts/website.sh start [port]   start the database (with sample rows) and the web host (default port 8080)
#   scripts/website.sh stop           stop the web host (and the database, unless another user still runs it)
set -e
cd "$(dirname "$0")/.."
ROOT=$(pwd)
RUN=$ROOT/run
SITE=$ROOT/003_DorteRen/site
HOST=$ROOT/stubs/WebHost/bin/Debug/net48/WebHost.exe
PIDF=$RUN/website.pid
mkdir -p "$RUN"
case "$1" in
  start)
    PORT=${2:-8080}
    [ -f "$HOST" ] || dotnet build stubs/WebHost/WebHost.csproj -v q
    [ -f "$SITE/bin/DorteRen.Web.dll" ] || dotnet build 003_DorteRen/DorteRen.Web.csproj -v q
    scripts/db.sh start --sample
    # The core's setup records the read-only reporting login in the registry (the SLM reports read it through
    # QuabeRex.GetReadonlyConString); its stand-in stubs/CoreSetup does that here, as for the ERP console.
    CS='Provider=SQLOLEDB;Data Source=127.0.0.1,55432;Initial Catalog=ldms;User ID=ldms;Password=ldms'
    mcs -nologo -r:"$SITE/bin/CyviVia.ManagementSuite.dll" -r:System.Security.dll -out:"$RUN/CoreSetup.exe" stubs/CoreSetup/CoreSetup.cs
    MONO_PATH="$SITE/bin" mono "$RUN/CoreSetup.exe" ldms "$CS"
    if [ -f "$PIDF" ] && kill -0 "$(cat "$PIDF")" 2>/dev/null; then echo "already running"; exit 0; fi
    MONO_IOMAP=all nohup mono "$HOST" "$PORT" "$SITE" >"$RUN/website.log" 2>&1 &
    echo $! >"$PIDF"
    for i in $(seq 1 60); do
      curl -s -o /dev/null "http://127.0.0.1:$PORT/report/report.css" && { echo "http://127.0.0.1:$PORT/report/Report_List.aspx"; exit 0; }
      sleep 1
    done
    echo "web host did not answer; see $RUN/website.log" >&2; exit 1 ;;
  stop)
    if [ -f "$PIDF" ]; then kill "$(cat "$PIDF")" 2>/dev/null || true; rm -f "$PIDF"; fi
    scripts/db.sh stop ;;
  *) echo "usage: $0 start|stop [port]" >&2; exit 2 ;;
esac
