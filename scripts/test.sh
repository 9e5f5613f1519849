#!/bin/bash
# Builds the solution and runs every test project under Mono with xunit.runner.console 2.9.3.
# Last line: "N passed, N failed". Exits non-zero when the build breaks or a test fails.
cd "$(dirname "$0")/.."
ROOT=$(pwd)
bash scripts/install.sh || exit 1
export MONO_IOMAP=all
dotnet build Product.sln -c Debug -nologo -v q || { echo "build failed"; echo "0 passed, 1 failed"; exit 1; }
RUNNER=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe 2>/dev/null | head -1)
[ -n "$RUNNER" ] || { echo "xunit.runner.console 2.9.3 not restored"; echo "0 passed, 1 failed"; exit 1; }
# uxtheme.dll stand-in for the console's tree views (stubs/uxtheme), found by Mono through LD_LIBRARY_PATH.
mkdir -p run && gcc -shared -fPIC -o run/libuxtheme.so stubs/uxtheme/uxtheme.c || exit 1
export LD_LIBRARY_PATH=$ROOT/run${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
STARTED_DB=0
if [ -x scripts/db.sh ]; then
  bash scripts/db.sh status >/dev/null 2>&1 || STARTED_DB=1
  bash scripts/db.sh start --fresh --sample || { echo "database did not start"; echo "0 passed, 1 failed"; exit 1; }
fi
OUT=$(mktemp -d)
RC=0
HUNG=0
for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
  [ -f "$dll" ] || continue
  name=$(basename "$dll" .dll)
  # Each assembly gets 15 minutes; one that has not ended by then (e.g. hung at its domain's unload) is stopped and counted as a failure.
  timeout -k 30 15m xvfb-run -a -s "-screen 0 1280x1024x24" mono "$RUNNER" "$dll" -noshadow -xml "$OUT/$name.xml"
  case $? in
    0) ;;
    124|137) echo "$name: TIMED OUT, did not end within 15 minutes (counted as a failure)"; HUNG=$((HUNG+1)); RC=1 ;;
    *) RC=1 ;;
  esac
done
[ $STARTED_DB = 1 ] && bash scripts/db.sh stop
python3 - "$OUT" "$RC" "$HUNG" <<'PY'
import glob, sys, xml.etree.ElementTree as ET
p, f = 0, int(sys.argv[3])
for x in glob.glob(sys.argv[1] + '/*.xml'):
    for a in ET.parse(x).getroot().iter('assembly'):
        p += int(a.get('passed', 0)); f += int(a.get('failed', 0)) + int(a.get('errors', 0))
if p + f == 0 and sys.argv[2] != '0': f = 1
print('%d passed, %d failed' % (p, f))
sys.exit(1 if f or sys.argv[2] != '0' else 0)
PY
