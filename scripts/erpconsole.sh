#!/bin/bash
# Starts the ERP console (006, ERPConsole.exe) on the project's database with its sample rows.
#   scripts/erpconsole.sh [--user NAME]
# Uses the X display in DISPLAY when there is one, else a virtual one (Xvfb, through xvfb-run).
# Before it starts, stubs/CoreSetup (stand-in for the core's setup) records the read-only reporting
# connection in Mono's registry, and stubs/uxtheme stands in for uxtheme.dll (built with gcc).
# --user runs it as another console user (appSettings ConsoleUser of a copy of its config file);
# the sample user CORE\Guest holds no rights on the console and gets the "no rights" message.
cd "$(dirname "$0")/.." || exit 1
ROOT=$(pwd)
BIN=$ROOT/006_DorteRenERP/bin/Debug/net48
USER_NAME=""
[ "$1" = "--user" ] && USER_NAME=$2

scripts/db.sh start --sample || exit 1
[ -f "$BIN/ERPConsole.exe" ] || dotnet build 006_DorteRenERP/ERPConsole.csproj -nologo -v q || exit 1

# The core's setup records the read-only reporting login in the registry; its stand-in does that here.
CS='Provider=SQLOLEDB;Data Source=127.0.0.1,55432;Initial Catalog=ldms;User ID=ldms;Password=ldms'
mkdir -p run
mcs -nologo -r:"$BIN/CyviVia.ManagementSuite.dll" -r:System.Security.dll -out:run/CoreSetup.exe stubs/CoreSetup/CoreSetup.cs || exit 1
MONO_PATH=$BIN mono run/CoreSetup.exe ldms "$CS" || exit 1

# The report web site's setup records its install folder (WEBDIR), whose bin holds SCHEDREP.EXE, the program a
# scheduled report runs (Manage Reports, Schedule); here that folder is stubs/, whose bin holds its stand-in.
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\DorteRen\ExecRP", "WEBDIR", "'"$ROOT"'/stubs");' >/dev/null || exit 1

if [ -n "$USER_NAME" ]; then
  # A copy of the program folder whose config names the other console user (and the same core folder).
  RUNBIN=$ROOT/run/erpconsole-user
  rm -rf "$RUNBIN"; mkdir -p "$RUNBIN"; cp -r "$BIN"/. "$RUNBIN"/
  python3 - "$RUNBIN/ERPConsole.exe.config" "$USER_NAME" "$ROOT/003_DorteRen/site/" <<'PY'
import sys, xml.etree.ElementTree as ET
t = ET.parse(sys.argv[1])
for a in t.getroot().iter('add'):
    if a.get('key') == 'ConsoleUser':
        a.set('value', sys.argv[2])
    if a.get('key') == 'LDMainPath':
        a.set('value', sys.argv[3])
t.write(sys.argv[1])
PY
  BIN=$RUNBIN
fi

# uxtheme.dll (Windows visual styles) stand-in for the arrow tree views: stubs/uxtheme.
gcc -shared -fPIC -o run/libuxtheme.so stubs/uxtheme/uxtheme.c || exit 1
export LD_LIBRARY_PATH=$ROOT/run${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}

# The web browser that Run opens reports in: where none is installed (no x-www-browser), stubs/bin/xdg-open
# records each URL in run/browser.log instead.
command -v x-www-browser >/dev/null || export PATH=$ROOT/stubs/bin:$PATH

cd "$BIN" || exit 1
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then
  exec mono ERPConsole.exe
else
  exec xvfb-run -a -s "-screen 0 1024x768x24" mono ERPConsole.exe
fi
