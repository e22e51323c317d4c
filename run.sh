#!/usr/bin/env bash
# ./run.sh test   installs what is missing, sets up a new database, starts the stand-ins, builds and runs the tests.
# ./run.sh start  the same setup keeping the data there is, then builds and runs the service until Ctrl-C or SIGTERM.
set -euo pipefail
cd "$(dirname "$0")"
mode=${1:-}
[ "$mode" = test ] || [ "$mode" = start ] || { echo "usage: $0 test|start" >&2; exit 2; }

packages="mono-devel mono-4.0-service libmono-system-windows-forms4.0-cil libmono-system-serviceprocess4.0-cil
  libmono-system-configuration-install4.0-cil xvfb xauth mariadb-server"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi

# MariaDB, the database and its user (those of src/App.config), and the tables of db/schema.sql.
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
if [ "$mode" = test ]; then mariadb -e "DROP DATABASE IF EXISTS SyraVioSMSSender"; fi
mariadb -e "CREATE DATABASE IF NOT EXISTS SyraVioSMSSender;
  CREATE USER IF NOT EXISTS 'syravio'@'localhost' IDENTIFIED BY 'syravio';
  GRANT ALL ON SyraVioSMSSender.* TO 'syravio'@'localhost';"
mariadb SyraVioSMSSender < db/schema.sql

# The SMSC and SMTP stand-ins, on the ports and with the account of the seeded connection rows.
(cd stubs && npm ci --silent --no-audit --no-fund)
pkill -f "node servers.js" || true
if [ "$mode" = test ]; then output=servers.log; else output=/dev/stdout; fi
(cd stubs && exec node servers.js 2775 2525 syravio secret >"$output" 2>&1) &
stand_ins=$!
trap 'kill $stand_ins 2>/dev/null || true' EXIT
sleep 1

if [ "$mode" = test ]; then
    xvfb-run -a dotnet test tests/BelneLia.Tests
else
    dotnet build src -v quiet -nologo
    cd src/bin/Debug/net48
    mono-service --debug BelneLia.exe &
    service=$!
    trap 'kill -TERM $service 2>/dev/null || true' INT TERM
    wait $service || wait $service
fi
