#!/usr/bin/env bash
# Starts what the tests and the example need: MariaDB (installed with apt-get when missing), the schema
# src/ELMERA1.0.1/BD/elmera.sql, and the SQL Server stand-in on 127.0.0.1:$TDS_PUERTO; waits until it answers.
set -e
cd "$(dirname "$0")/.."
export TDS_PUERTO="${TDS_PUERTO:-14330}"
export TDS_MARIADB="${TDS_MARIADB:-Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root}"
if ! command -v mariadb >/dev/null; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -yq mariadb-server >/dev/null
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
mariadb < src/ELMERA1.0.1/BD/elmera.sql
dotnet build -c Release -o stubs/SqlServerStandIn/bin/salida stubs/SqlServerStandIn >/dev/null
pkill -f SqlServerStandIn.dll && pidwait -f SqlServerStandIn.dll || true
setsid dotnet stubs/SqlServerStandIn/bin/salida/SqlServerStandIn.dll </dev/null >/tmp/SqlServerStandIn.log 2>&1 &
for i in $(seq 60); do
    (exec 3<>"/dev/tcp/127.0.0.1/$TDS_PUERTO") 2>/dev/null && exit 0
    sleep 0.5
done
cat /tmp/SqlServerStandIn.log; exit 1
