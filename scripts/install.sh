#!/bin/bash
# Installs what a fresh machine lacks to build, run and test the project (Debian packages).
# Idempotent: packages already present are skipped.
set -e
PKGS="mono-complete xvfb xauth postgresql unixodbc odbc-postgresql snmp snmpd iputils-ping traceroute msitools gcc slapd ldap-utils xdotool"
MISSING=""
for p in $PKGS; do
  dpkg -s "$p" >/dev/null 2>&1 || MISSING="$MISSING $p"
done
if [ -n "$MISSING" ]; then
  echo "installing:$MISSING"
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -q
  apt-get install -y -q $MISSING
fi
